/*
 * Shortens a long by dividing by 1000 while it is at least one million and taking the next suffix,
 * then prints it with group separators and no decimals: 12,345,678 becomes 12,345.678 and prints
 * "12,346K". Negative values are never divided.
 */
using UnityEngine;

namespace TelneDor.Util.BigNumerFormatting
{
    public class BigNumberFormatter
    {
        public string Format(long value)
        {
            // long.MaxValue is something like "9,223,372,036,854,775,807" (19 digits)
            string[] suffixes = { string.Empty, "K", "M", "B", "T", "Qa", "Qi", "Sx" };
            double d = value;
            int i = 0;
            while (d >= 1000000 && i < suffixes.Length - 1)
            {
                d /= 1000;
                i++;
            }
            return string.Format("{0:N0}{1}", d, suffixes[i]);
        }
    }
}
