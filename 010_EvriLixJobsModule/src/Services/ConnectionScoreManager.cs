/*
 * Tracks upload successes and failures to choose one of four connection buckets, 0 to 3, starting
 * at 3. Each bucket has a score clamped to -100..100. A success raises the current bucket's score
 * and a failure lowers it; at 99 or above the manager moves up a bucket, and at -99 or below it
 * moves down one. Demotions are counted, so a bucket that has been demoted into climbs back more
 * slowly and one that has been demoted from falls faster. All state changes happen under one lock.
 */
using System;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;

namespace EvriLix.JobsModule.Services
{
    internal class ConnectionScoreManager : IConnectionScoreManager
    {
        [DebuggerDisplay("\\{Score = {_score}, DemotedToThisBucketCount = {_demotedToThisBucketCount}, DemotedFromThisBucketCount = {_demotedFromThisBucketCount}\\}")]
        private class BucketScore
        {
            private readonly int _bucketIndex;
            private readonly ILogger<ConnectionScoreManager> _logger;
            private double _score = 0;
            private int _demotedToThisBucketCount = 0;
            private int _demotedFromThisBucketCount = 0;

            public BucketScore(int bucketIndex, ILogger<ConnectionScoreManager> logger)
            {
                _bucketIndex = bucketIndex;
                _logger = logger;
            }

            public void IncreaseScore()
            {
                // The step shrinks with each demotion into this bucket. With no demotions it is
                // 20, so five successes take a fresh score from 0 to 100. After one demotion it is
                // 10, so ten successes are needed.
                var increment = 20.0 / (_demotedToThisBucketCount + 1.0);
                var oldScore = _score;
                _score = Math.Clamp(_score + increment, -100, 100);
                _logger.LogDebug("Increased score for bucket #{Bucket} from {Old} to {New}", _bucketIndex, oldScore, _score);
            }

            public void DecreaseScore()
            {
                // The step grows with each demotion away from this bucket. At first it is 20, so
                // five failures reach -100. After one demotion it is 40, so three failures reach
                // -120, which is clamped to -100.
                var decrement = 20.0 * (_demotedFromThisBucketCount + 1.0);
                var oldScore = _score;
                _score = Math.Clamp(_score - decrement, -100, 100);
                _logger.LogDebug("Decreased score for bucket #{Bucket} from {Old} to {New}", _bucketIndex, oldScore, _score);
            }

            public bool ShouldPromote()
                => _score >= 99.0;

            public bool ShouldDemote()
                => _score <= -99.0;

            public void DemotedFromThisOne()
            {
                _demotedFromThisBucketCount++;
            }

            public void DemotedToThisOne()
            {
                // The logged count is the value before this demotion is added.
                _logger.LogInformation("Demoted to bucket #{Bucket}. Demotion count: {Demotions}", _bucketIndex, _demotedToThisBucketCount);
                _demotedToThisBucketCount++;
                _score = 0;
            }

            /// <summary>
            /// Only the bucket being entered is reset. The bucket left behind keeps its high score.
            /// </summary>
            public void PromoteToThisOne()
            {
                _logger.LogInformation("Promoted to bucket #{Bucket}", _bucketIndex);
                _score = 0;
            }
        }

        private readonly BucketScore[] _buckets;
        private int _currentBucket;
        private readonly object _lock = new();

        public ConnectionScoreManager(ILogger<ConnectionScoreManager> logger)
        {
            _currentBucket = 3;
            _buckets = new BucketScore[]
            {
                new(0, logger),
                new(1, logger),
                new(2, logger),
                new(3, logger)
            };
        }

        public int CurrentBucket
        {
            get
            {
                lock (_lock)
                {
                    return _currentBucket;
                }
            }
        }

        public void UploadSucceeded()
        {
            lock (_lock)
            {
                _buckets[_currentBucket].IncreaseScore();

                if (!_buckets[_currentBucket].ShouldPromote())
                {
                    return;
                }

                // Don't promote beyond the last one
                if (_currentBucket == 3)
                {
                    // At the top bucket the score stays pinned near 100 and no promotion happens.
                    return;
                }

                _currentBucket += 1;
                _buckets[_currentBucket].PromoteToThisOne();
            }
        }

        public void UploadFailed()
        {
            lock (_lock)
            {
                _buckets[_currentBucket].DecreaseScore();

                if (!_buckets[_currentBucket].ShouldDemote())
                {
                    return;
                }

                // Don't demote below the first one
                if (_currentBucket == 0)
                {
                    return;
                }

                // This is recorded before moving down, so the bucket just left falls faster when
                // it is current again and uploads fail.
                _buckets[_currentBucket].DemotedFromThisOne(); // we demoted from the current bucket

                _currentBucket -= 1;
                _buckets[_currentBucket].DemotedToThisOne(); // we demoted to the lower bucket
            }
        }
    }
}
