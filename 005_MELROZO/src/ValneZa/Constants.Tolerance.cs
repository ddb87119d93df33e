/*
 * Adds to the shared constants a distance tolerance and an equality test for doubles that allows a
 * given tolerance.
 */
using System;

namespace ValneZa
{
    public static partial class Constants
    {
        /// <summary>Below this, two distances count as equal.</summary>
        public static readonly Length DistanceTolerance = new Length(1e-4, Units.Meters());

        public static bool IsAlmostEqual(double iValue1, double iValue2, double iTolerance)
        {
            // The bound is inclusive, so 1.0 and 1.5 with tolerance 0.5 count as equal.
            return Math.Abs(iValue1 - iValue2) <= iTolerance;
        }
    }
}
