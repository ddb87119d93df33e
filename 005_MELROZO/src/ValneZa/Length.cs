/*
 * Keeps a value in the units it was given in; GetValueIn multiplies it by the factor Units gives
 * from those units to the requested ones.
 */
namespace ValneZa
{
    /// <summary>A distance with its unit.</summary>
    public partial struct Length
    {
        private readonly double mValue;
        private readonly Units mUnits;

        public Length(double iValue, Units iUnits)
        {
            mValue = iValue;
            mUnits = iUnits;
        }

        public double GetValueIn(Units iUnits)
        {
            return mValue * Units.GetConversionFactor(mUnits, iUnits);
        }
    }
}
