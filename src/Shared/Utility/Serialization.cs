namespace Opsive.Shared.Utility
{
    /// <summary>
    /// Serialization helpers.
    /// </summary>
    public static class Serialization
    {
        /// <summary>
        /// Returns a hash of the string which is the same in every run (unlike string.GetHashCode).
        /// </summary>
        /// <param name="value">The string to hash.</param>
        /// <returns>The 32-bit FNV-1a hash of the string.</returns>
        public static int StringHash(string value)
        {
            if (value == null) {
                return 0;
            }
            unchecked {
                var hash = (int)2166136261;
                for (int i = 0; i < value.Length; ++i) {
                    hash = (hash ^ value[i]) * 16777619;
                }
                return hash;
            }
        }
    }
}
