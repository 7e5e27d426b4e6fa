/*
 * Wraps the locker conversion service so callers get the new locker's path or an exception instead
 * of a Result. ConvertToLocker passes Create a delegate that runs the conversion. Create awaits
 * it, logs any thrown exception, and turns a failed result into an exception carrying the result's
 * error text.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Communication.Models;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services
{
    [AppScope(Scope.SharedInstance, true, AppUsing.PrimaryApp)]
    public class LockerCreationService: ILockerCreationService
    {
        #region Fields
        private readonly ILockerConvertService _lockerConvertService;
        private readonly IMelranexLogger _logger;
        #endregion

        #region Constructor
        public LockerCreationService(ILockerConvertService lockerConvertService, IMelranexLogger logger)
        {
            _logger = logger;
            _lockerConvertService = lockerConvertService;
        }
        #endregion

        #region Implementation
        public async Task<string> ConvertToLocker(string lockerPath, string sourcePath, ConvertToLockerType type)
        {
            return await Create(() => 
                CreateContainerFromConversion(lockerPath, sourcePath, type));
        }

        private async Task<string> Create(Func<Task<Result<LockerCreateResult>>> createContainerAction)
        {
            // Preset to a failure so that a thrown exception, which leaves this value unchanged,
            // also ends in the throw below after being logged.
            Result<LockerCreateResult> createResult = Result.Fail<LockerCreateResult>("");
            try {
                createResult = await createContainerAction();
            }
            catch (Exception e)
            {
                _logger.Error("Failed to create locker container", e);
            }
            
            if (!createResult.Success) {
                throw new Exception(createResult.Error);
            }

            // A successful result with a null Value returns null rather than throwing.
            return createResult.Value?.Path;
        }

        private async Task<Result<LockerCreateResult>> CreateContainerFromConversion(
            string lockerPath,
            string sourcePath,
            ConvertToLockerType type)
        {
            // The service takes the source path first and the locker path second, the reverse of
            // ConvertToLocker's parameter order.
            return await _lockerConvertService.ConvertFolderToLocker(sourcePath, lockerPath, type);
        }
        #endregion
    }
}
