using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace EvriLix.JobsModule;

/// <summary>
/// Tracks global connection health and controls upload concurrency buckets.
/// Buckets represent different levels of parallelism, from most concurrent (Strong)
/// to most sequential (Unstable). Successes/failures gradually promote or demote
/// the active bucket based on internal scoring rules.
/// </summary>
internal class ConnectionScoreManager : IConnectionScoreManager {
    /// <summary>
    /// Every read and write of the current bucket and its scores goes through this lock, because
    /// uploads report results concurrently.
    /// </summary>
    private readonly object _lock = new();

    private readonly BucketScore[] _buckets;
    private int _currentBucket;

    public ConnectionScoreManager(ILogger<ConnectionScoreManager> logger) {
        // Uploads start at full concurrency and are demoted only after repeated failures.
        _currentBucket = (int)ConnectionBucket.Strong;
        // Array positions must match the enum values, since the current bucket number indexes this
        // array directly.
        _buckets = new[] {
            new BucketScore((int)ConnectionBucket.Unstable, logger),
            new BucketScore((int)ConnectionBucket.Weak, logger),
            new BucketScore((int)ConnectionBucket.Good, logger),
            new BucketScore((int)ConnectionBucket.Strong, logger)
        };
    }

    /// <summary>
    /// Returns the current bucket number (0 = Unstable, 3 = Strong).
    /// </summary>
    public int CurrentBucket {
        get {
            lock (_lock) {
                return _currentBucket;
            }
        }
    }

    public void UploadSucceeded() {
        lock (_lock) {
            _buckets[_currentBucket].IncreaseScore();

            if (_buckets[_currentBucket].ShouldPromote()) {
                // At Strong the score stays near the cap and is never reset, so one failure there
                // does not trigger a demotion.
                if (_currentBucket == (int)ConnectionBucket.Strong) return;

                ++_currentBucket;
                _buckets[_currentBucket].PromoteToThisOne();
            }
        }
    }

    public void UploadFailed() {
        lock (_lock) {
            _buckets[_currentBucket].DecreaseScore();

            if (_buckets[_currentBucket].ShouldDemote()) {
                // At Unstable the score keeps falling to the clamp floor and no demotion counter
                // changes.
                if (_currentBucket == (int)ConnectionBucket.Unstable) return;

                // The bucket left behind counts the demotion, which makes its later failures cost
                // more after a promotion back into it.
                _buckets[_currentBucket].DemotedFromThisOne();
                --_currentBucket;
                _buckets[_currentBucket].DemotedToThisOne();
            }
        }
    }

    [DebuggerDisplay(
        "\\{Score = {_score}, DemotedToThisBucketCount = {_demotedToThisBucketCount}, DemotedFromThisBucketCount = {_demotedFromThisBucketCount}\\}")]
    private class BucketScore {
        /// <summary>
        /// Scores are clamped to ±100, while promotion and demotion trigger at ±99, so a clamped
        /// score always passes the threshold.
        /// </summary>
        private const double maxScore = 100;

        private readonly int _bucketIndex;
        private readonly ILogger _logger;

        private double _score;
        private int _demotedToThisBucketCount;
        private int _demotedFromThisBucketCount;

        public BucketScore(int bucketIndex, ILogger<ConnectionScoreManager> logger) {
            _bucketIndex = bucketIndex;
            _logger = logger;
        }

        /// <summary>
        /// Increases score after a successful job. Bigger bonus if demoted less often.
        /// </summary>
        public void IncreaseScore() {
            // Starting from zero, promotion takes 5 successes with no demotions into this bucket
            // (20 each), or 10 after one demotion (10 each).
            var succeededJobScore = 20d / (_demotedToThisBucketCount + 1);
            var oldScore = _score;
            _score = Math.Clamp(_score + succeededJobScore, -maxScore, maxScore);
            _logger.LogDebug("Increased score for bucket #{Bucket} from {Old} to {New}", _bucketIndex, oldScore, _score);
        }

        /// <summary>
        /// Decreases score after a failed job. Bigger penalty if demoted more often.
        /// </summary>
        public void DecreaseScore() {
            // A bucket never demoted from falls after 5 failures (−20 each). After one demotion
            // from it, each failure costs −40, so 3 failures reach −120, clamped to −100.
            var failedJobScore = 20d * (_demotedFromThisBucketCount + 1);
            var oldScore = _score;
            _score = Math.Clamp(_score - failedJobScore, -maxScore, maxScore);
            _logger.LogDebug("Decreased score for bucket #{Bucket} from {Old} to {New}", _bucketIndex, oldScore, _score);
        }

        /// <summary>
        /// True if the score is high enough to upgrade to a more concurrent bucket.
        /// </summary>
        public bool ShouldPromote() => _score >= 99;

        /// <summary>
        /// True if the score is low enough to downgrade to a more sequential bucket.
        /// </summary>
        public bool ShouldDemote() => _score <= -99;

        /// <summary>
        /// Marks this bucket as having been demoted from.
        /// </summary>
        public void DemotedFromThisOne() => _demotedFromThisBucketCount++;

        /// <summary>
        /// Marks this bucket as having been demoted to.
        /// Resets score to the default.
        /// </summary>
        public void DemotedToThisOne() {
            // The count is logged before it is incremented, so the first demotion shows 0.
            _logger.LogInformation("Demoted to bucket #{Bucket}. Demotion count: {Demotions}", _bucketIndex, _demotedToThisBucketCount);
            _demotedToThisBucketCount++;
            _score = 0;
        }

        /// <summary>
        /// Marks this bucket as having been promoted to.
        /// Resets score to the default.
        /// </summary>
        public void PromoteToThisOne() {
            _logger.LogInformation("Promoted to bucket #{Bucket}", _bucketIndex);
            _score = 0;
        }
    }
}
