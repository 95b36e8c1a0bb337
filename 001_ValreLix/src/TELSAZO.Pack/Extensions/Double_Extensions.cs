/*
 * Snaps doubles to multiples of an integer step, nearest or downward.
 */
using System;

namespace TELSAZO.Pack.Extensions
{
    public static class Double_Extensions
    {
        public static double Round(this double value, int roundTo)
        {
            // Math.Round rounds halves to even: 25 with step 10 gives 2.5 → 2 → 20.
            return (int)(Math.Round(value / roundTo) * roundTo);
        }

        public static double RoundDown(this double value, int roundTo)
        {
            return Math.Floor(value / roundTo) * roundTo;
        }
    }
}
