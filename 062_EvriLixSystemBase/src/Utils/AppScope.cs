using System;

namespace EvriLix.SystemBase.Utils
{
    /// <summary>
    /// Marks a class for the container: each program's registration scans its assemblies and
    /// registers the marked classes (every <see cref="Scope"/> name is the one value that its test reads),
    /// through its interfaces (<see cref="RegisterAsInterface"/>, unless a mark passes false: the marks write false
    /// on the classes that their callers take as the class itself).
    /// The attribute is read with inherit false: a derived class carries its own.
    /// The other named arguments are notes of the callers; what they name as uses joins <see cref="UsingInApp"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class AppScope : Attribute
    {
        public AppScope(
            Scope scope = Scope.Singleton,
            bool registerAsInterface = true,
            AppUsing appUsing = AppUsing.None,
            bool asInterface = false,
            Scope inheritanceLevel = Scope.Singleton,
            AppUsing useType = AppUsing.None,
            AppUsing usage = AppUsing.None,
            AppUsing use = AppUsing.None,
            AppUsing useCase = AppUsing.None,
            AppUsing usedBy = AppUsing.None,
            AppUsing onAction = AppUsing.None,
            AppUsing priority = AppUsing.None,
            AppUsing app = AppUsing.None,
            bool lifetimeScope = false,
            bool loadOnAppBootstrap = false,
            bool createOnStart = false,
            bool lazy = false,
            bool isPublic = false,
            bool isGlobal = false,
            bool makeGlobal = false,
            bool isChildScope = false,
            bool isClientSide = false,
            bool isCritical = false,
            bool isMainApp = false,
            bool isMultiInstance = false,
            bool multiConsumer = false,
            bool isTrusted = false,
            bool isUiScreen = false,
            bool isWindow = false,
            bool runInElevatedIfUserIsNot = false,
            bool shouldLog = false,
            bool toReset = false,
            bool usedInTests = false)
        {
            Scope = scope == Scope.Singleton ? inheritanceLevel : scope;
            RegisterAsInterface = registerAsInterface || asInterface;
            UsingInApp = appUsing | useType | usage | use | useCase | usedBy | onAction | priority | app;
        }

        public AppScope(Scope scope, AppUsing appUsing)
        {
            Scope = scope;
            UsingInApp = appUsing;
        }

        /// <summary>
        /// A class registered as the given service type: it is resolved through its interfaces.
        /// </summary>
        public AppScope(Type serviceType)
        {
            RegisterAsInterface = true;
        }

        public Scope Scope { get; }

        public AppUsing UsingInApp { get; private set; }

        public AppUsing Using
        {
            get => UsingInApp;
            set => UsingInApp = value;
        }

        public bool RegisterAsInterface { get; set; } = true;
    }
}
