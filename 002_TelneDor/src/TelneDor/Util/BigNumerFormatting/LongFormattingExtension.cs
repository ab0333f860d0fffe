/*
 * Holds rounding helpers and the static BigNumberFormatter they share with the formatting
 * extension. GetFourToSixDigitsNumber splits a value into result times multiplier, and
 * CeilingToSix and RoundToSix round result to a whole number before scaling back.
 */
using System;
using UnityEngine;

namespace TelneDor.Util.BigNumerFormatting
{
    public static class LongFormattingExtension
    {
        public static string FormattedString(this long value)
        {
            return _formatter.Format(value);
        }

        public static long CeilingToSix(this double value)
        {
            double result, multiplier;
            GetFourToSixDigitsNumber(value, out result, out multiplier);

            return (long)(Math.Ceiling(result) * multiplier);
        }

        public static long RoundToSix(double value)
        {
            double result, multiplier;
            GetFourToSixDigitsNumber(value, out result, out multiplier);

            return (long)(Math.Round(result) * multiplier);
        }

        public static void GetFourToSixDigitsNumber(double value, out double result, out double multiplier)
        {
            result = value;
            multiplier = 1.0;
            // && binds tighter than ||, so dividing by ten goes on while result exceeds one
            // million or the multiplier is neither 1 nor a multiple of 1000. 12,345,678 stops at
            // 12,345.678 with multiplier 1000, so RoundToSix gives 12,346,000, while values up to
            // one million keep multiplier 1.
            while (result > 1000000 || (long)multiplier != 1 && (long)multiplier % 1000 != 0)
            {
                result = result / 10.0;
                multiplier = multiplier * 10.0;
            }
        }

        public static BigNumberFormatter _formatter = new BigNumberFormatter();
    }
}
