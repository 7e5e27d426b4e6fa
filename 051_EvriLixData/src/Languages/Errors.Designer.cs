using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace EvriLix.Data.Languages
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    public class Errors
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Errors()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("EvriLix.Data.Languages.Errors", typeof(Errors).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        public static string FailedToRetrieveLockersConfigsFromApi => ResourceManager.GetString("FailedToRetrieveLockersConfigsFromApi", resourceCulture);

        public static string IpcExceptionMessage => ResourceManager.GetString("IpcExceptionMessage", resourceCulture);

        public static string IpcSessionExceptionMessage => ResourceManager.GetString("IpcSessionExceptionMessage", resourceCulture);

        public static string LockerContentsRetrievalError => ResourceManager.GetString("LockerContentsRetrievalError", resourceCulture);

        public static string RalveRiaNotInitializedExceptionMessage => ResourceManager.GetString("RalveRiaNotInitializedExceptionMessage", resourceCulture);

        public static string PayloadDeserializationExceptionMessage => ResourceManager.GetString("PayloadDeserializationExceptionMessage", resourceCulture);

        public static string PayloadExceptionMessage => ResourceManager.GetString("PayloadExceptionMessage", resourceCulture);

        public static string PayloadNotFoundExceptionMessage => ResourceManager.GetString("PayloadNotFoundExceptionMessage", resourceCulture);

        public static string QuickTourErrorMessage => ResourceManager.GetString("QuickTourErrorMessage", resourceCulture);

        public static string QuickTourErrorTitle => ResourceManager.GetString("QuickTourErrorTitle", resourceCulture);

        public static string ServiceShutDownExceptionMessage => ResourceManager.GetString("ServiceShutDownExceptionMessage", resourceCulture);

        public static string TrayApplicationNotRunningError => ResourceManager.GetString("TrayApplicationNotRunningError", resourceCulture);

        public static string TrayApplicationNotRunningErrorTitle => ResourceManager.GetString("TrayApplicationNotRunningErrorTitle", resourceCulture);

        public static string TrayApplicationVersionTooOldError => ResourceManager.GetString("TrayApplicationVersionTooOldError", resourceCulture);

        public static string TrayApplicationVersionTooOldErrorTitle => ResourceManager.GetString("TrayApplicationVersionTooOldErrorTitle", resourceCulture);

        public static string UnableToDecryptPrivateKeyErrorMessage => ResourceManager.GetString("UnableToDecryptPrivateKeyErrorMessage", resourceCulture);

        public static string UserUnauthenticatedErrorMessage => ResourceManager.GetString("UserUnauthenticatedErrorMessage", resourceCulture);
    }
}
