namespace ValneZa
{
    /// <summary>An area with the length unit it is measured in (square units).</summary>
    public struct Area
    {
        public const string SUPERSCRIPT2 = "\u00B2";

        private readonly double mValue;
        private readonly Units mUnits;

        public Area(double iValue, Units iUnits)
        {
            mValue = iValue;
            mUnits = iUnits;
        }

        /// <summary>The area in square iUnits.</summary>
        public double GetValueIn(Units iUnits)
        {
            double factor = Units.GetConversionFactor(mUnits, iUnits);
            return mValue * factor * factor;
        }
    }
}
