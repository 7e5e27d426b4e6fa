namespace Melranex.Communication.Ipc.Utilities
{
    #region

    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// Helps serialize Message headers dictionary into a collection of strings and deserialize.
    /// </summary>
    internal static class HeadersHelper
    {
        /// <summary>
        /// Sets character to split the header into field and value.
        /// </summary>
        private const char HEADER_FIELD_SEPARATOR_CHAR = '=';

        /// <summary>
        /// Count of parts in header Key=Value.
        /// </summary>
        private const int HEADER_FIELD_PART_COUNT = 2;

        /// <summary>
        /// Converts a key-value pair to a Key=Value header string.
        /// </summary>
        /// <param name="header">The key-value pair.</param>
        /// <returns>The header.</returns>
        public static string AssembleHeader(KeyValuePair<string, string> header)
        {
            // A null key or value formats as an empty string, so the result always contains the
            // separator, even when both parts are empty.
            return string.Format("{0}{1}{2}", header.Key, HEADER_FIELD_SEPARATOR_CHAR, header.Value);
        }

        /// <summary>
        /// Converts a key and a value to a Key=Value header string.
        /// </summary>
        /// <param name="key">Key of the header.</param>
        /// <param name="value">Value of the header.</param>
        /// <returns>The header.</returns>
        public static string AssembleHeader(string key, string value)
        {
            return string.Format("{0}{1}{2}", key, HEADER_FIELD_SEPARATOR_CHAR, value);
        }

        /// <summary>
        /// Splits the specified header into Key=Value pair.
        /// </summary>
        /// <param name="header">Header to be split.</param>
        /// <param name="key">Key of the header.</param>
        /// <param name="value">Value of the header.</param>
        /// <returns>Returns true, if the header was split into Key and Value correctly.</returns>
        public static bool TrySplitHeader(string header, out string key, out string value)
        {
            key = null;
            value = null;

            if (string.IsNullOrEmpty(header))
            {
                return false;
            }

            // Splitting into at most two parts keeps any further '=' inside the value, so "a=b=c"
            // yields key "a" and value "b=c".
            var splitHeader = header.Split(new[] { HEADER_FIELD_SEPARATOR_CHAR }, HEADER_FIELD_PART_COUNT);

            // Split never returns an empty array for a non-empty string, so a key is always set
            // here, even on failure.
            if (splitHeader.Length > 0)
            {
                key = splitHeader[0];
            }

            // A header with no '=' leaves key set to the whole string and value null, and still
            // returns false.
            if (splitHeader.Length < HEADER_FIELD_PART_COUNT)
            {
                return false;
            }

            // The value may be empty, as in "a=", which still counts as a successful split.
            value = splitHeader[1];
            return true;
        }
    }
}
