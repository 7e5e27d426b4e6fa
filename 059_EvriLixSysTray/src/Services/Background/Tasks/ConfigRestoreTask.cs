/*
 * Defines a periodic task derived from PeriodicalBaseTaskClass. It receives a configuration
 * manager, the current user and a cloud service, and it overrides its base's interval, first-delay
 * and Run members.
 */
using EvriLix.Core.Contracts;
using EvriLix.Core.UserSession;
using EvriLix.Infrastructure.Cloud;
using EvriLix.Infrastructure.Config;
using EvriLix.Infrastructure.Extensions;
using EvriLix.Infrastructure.Web;
using EvriLix.SharedLib.Utility;

namespace EvriLix.SysTray.Services.Background.Tasks {
    public class ConfigRestoreTask : PeriodicalBaseTaskClass {
        private readonly ConfigurationManager _configurationManager;
        private readonly CurrentUser _currentUser;
        private readonly ICloudService _cloudService;

        public override int Frequency => 3600 * 1000; // 1 hour
        public override int DueTimer => 1 * 1000; // 1 second

        /// <summary>
        /// Stores each dependency in a read-only field, so the task keeps the same instances for
        /// its whole lifetime.
        /// </summary>
        public ConfigRestoreTask(ConfigurationManager configurationManager, CurrentUser currentUser, ICloudService cloudService) {
            _configurationManager = configurationManager;
            _currentUser = currentUser;
            _cloudService = cloudService;
        }

        public override async System.Threading.Tasks.Task Run() {
        }
    }
}
