namespace Melranex.Communication.Ipc.Utilities {
    #region

    using System.Reflection;

    #endregion

    /// <summary>
    ///     Tool for creating objects with internal constructors.
    /// </summary>
    internal static class ObjectFactory {
        /// <summary>
        ///     Creates the instance.
        /// </summary>
        /// <param name="args">
        ///     The arguments.
        /// </param>
        /// <typeparam name="T">
        ///     The type to create.
        /// </typeparam>
        /// <returns>
        ///     The <see cref="T" />.
        /// </returns>
        public static T CreateInstance<T>(params object[] args) {
            var type = typeof(T);
            // Only non-public instance constructors are searched, so a type whose matching
            // constructor is public is not found. The name lookup is case sensitive.
            return (T)type.Assembly.CreateInstance(
                type.FullName,
                false,
                BindingFlags.Instance | BindingFlags.NonPublic,
                null,
                args,
                null,
                null
                );
        }
    }
}
