namespace Opsive.Shared.Utility
{
    /// <summary>
    /// Compares strings in natural order: runs of digits are compared by their value, so "Item2" comes before "Item10".
    /// </summary>
    public static class NumericComparer
    {
        /// <summary>
        /// Compares the two strings.
        /// </summary>
        /// <returns>A negative value if x comes first, a positive value if y comes first, otherwise zero.</returns>
        public static int Compare(string x, string y)
        {
            if (x == null || y == null) {
                return x == null ? (y == null ? 0 : -1) : 1;
            }
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length) {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j])) {
                    var startX = i;
                    var startY = j;
                    while (i < x.Length && char.IsDigit(x[i])) { i++; }
                    while (j < y.Length && char.IsDigit(y[j])) { j++; }
                    var digitsX = x.Substring(startX, i - startX).TrimStart('0');
                    var digitsY = y.Substring(startY, j - startY).TrimStart('0');
                    // The longer run of significant digits is the larger number.
                    if (digitsX.Length != digitsY.Length) {
                        return digitsX.Length - digitsY.Length;
                    }
                    var result = string.CompareOrdinal(digitsX, digitsY);
                    if (result != 0) {
                        return result;
                    }
                } else {
                    var result = string.CompareOrdinal(x, i, y, j, 1);
                    if (result != 0) {
                        return result;
                    }
                    i++;
                    j++;
                }
            }
            return (x.Length - i) - (y.Length - j);
        }
    }
}
