/*
 * Sets up the first-run lockers in a fixed order. A personal locker goes under the cloud locker
 * folder, then an intro locker goes at the default locker path. Then two bundled files are written
 * into the current container. The caller's progressUpdate is awaited after each step, with 45, 90
 * and 100. Each locker passes through CreateLocker, which creates it, registers cloud lockers with
 * the cloud app and sends a success or failure analytics event. Navigation to the current
 * container's folder is started last and is not awaited.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Analytics.Moose;
using EvriLix.Core.Analytics.Moose.Enums;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Settings;
using EvriLix.Data;
using EvriLix.Data.Lockers;
using EvriLix.FileExplorer;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Services.OnboardingService.Contracts;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;
using static System.TimeSpan;
using static EvriLix.SystemBase.IO;
using static EvriLix.SystemBase.PathConstants;
using static EvriLix.Data.LockerContainerPath;
using Resources = EvriLix.Properties.Resources;

// ReSharper disable once CheckNamespace

namespace EvriLix.Services.OnboardingService
{
    [AppScope(Scope.Global)]
    public class OnboardingLockersCreationService : IOnboardingLockersCreationService
    {
        /// <summary>
        /// Reported in this order, so progress rises from 45 to 90 to 100.
        /// </summary>
        private const double FIRST_LOCKER_CREATION_PROGRESS = 45;
        private const double SECOND_LOCKER_CREATION_PROGRESS = 90;
        private const double FINAL_LOCKER_CREATION_PROGRESS = 100;
        
        private readonly ICurrentContainer _currentContainer;
        private readonly ICloudApp _cloudApp;
        private readonly INavigator _navigator;
        private readonly ILockerManager _lockerManager;
        /// <summary>
        /// One-second pause that NavigateToCurrentLocker waits before opening the folder.
        /// </summary>
        private readonly TimeSpan NAVIGATION_DELAY = FromSeconds(1);

        public OnboardingLockersCreationService(ICurrentContainer currentContainer, ICloudApp cloudApp,
            INavigator navigator, ILockerManager lockerManager)
        {
            _currentContainer = currentContainer;
            _cloudApp = cloudApp;
            _navigator = navigator;
            _lockerManager = lockerManager;
        }
        
        public async Task Create(CancellationToken token, Func<double, Task> progressUpdate)
        {
            // A failed locker creation does not throw, so progress is still reported and the next
            // step still runs.
            await CreatePersonalLocker();
            await progressUpdate(FIRST_LOCKER_CREATION_PROGRESS);

            await CreateIntroLocker();
            await progressUpdate(SECOND_LOCKER_CREATION_PROGRESS);
            
            CopyIntroFiles();
            await progressUpdate(FINAL_LOCKER_CREATION_PROGRESS);
            
            // Started through TaskRunner and not awaited, so Create returns before the one-second
            // delay and the navigation finish.
            TaskRunner.Run(NavigateToCurrentLocker);
        }
        
        private async Task CreatePersonalLocker()
        {
            // A fresh GUID gives the personal locker its own folder: CloudLockerPath, then the
            // GUID, then the Personal name passed through Extended.
            var newHashDirectory = Guid.NewGuid();
            var hashDirectory = PathCombine(SettingsManager.CloudLockerPath, newHashDirectory.ToString());
            var personalLockerPath = PathCombine(hashDirectory, Extended("Personal"));
            await CreateLocker(personalLockerPath, true);
        }

        private async Task CreateIntroLocker()
        {
            var introLockerPath = PathCombine(DefaultLockerPath, Extended("Intro"));
            // Passing false here means CreateOnboardingContainers receives true, the opposite of
            // the personal locker.
            await CreateLocker(introLockerPath, false);
        }

        private async Task NavigateToCurrentLocker()
        {
            await Task.Delay(NAVIGATION_DELAY);
            // Reads the current container when the delay ends, not when Create was called.
            _navigator.Navigate(new Folder(_currentContainer.Value.DecryptedPath));
        }

        private async Task CreateLocker(string path, bool hasToUnmountLocker)
        {
            // The flag is inverted: hasToUnmountLocker true sends false.
            var result =  await _currentContainer.CreateOnboardingContainers(path, !hasToUnmountLocker);
            if (!result.Success)
            {
                _cloudApp.SendAnalytics(new AnalyticsMessage(AnalyticsMessageType.GenericEvent,
                    new GenericEventPayload(MooseGenericEventType.FTUX, 
                        DalnerioEventStatus.failure, 
                        DalnerioEventTrigger.api)));
                // Only the failure event is sent; no locker lookup or cloud registration happens.
                return;
            }

            // The locker is looked up by the created path; a missing or non-cloud locker skips
            // CloudCreate but still sends the success event.
            var locker = _lockerManager.FindLocker(result.Value.Path);
            if (locker is not null && locker.IsCloudLocker())
            {
                await _cloudApp.CloudCreate(locker);
            }
            
            _cloudApp.SendAnalytics(new AnalyticsMessage(AnalyticsMessageType.GenericEvent,
                new GenericEventPayload(MooseGenericEventType.FTUX, 
                    DalnerioEventStatus.success, 
                    DalnerioEventTrigger.api)));
        }
        
        private void CopyIntroFiles()
        {
            // Both files go into the decrypted path of whatever container is current after the two
            // creations.
            WriteBytes(Resources.evrilix_startup_guide1, 
                PathCombine(_currentContainer.Value.DecryptedPath, "Quick Start Guide.pdf"));
            
            WriteBytes(Resources.EvriLix_encryption, 
                PathCombine(_currentContainer.Value.DecryptedPath, "Welcome.mp4"));    
        }
    }
}
