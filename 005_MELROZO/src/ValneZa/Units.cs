namespace ValneZa
{
    /// <summary>
    /// A length unit: its name and how many meters one unit is. default(Units) is no unit.
    /// </summary>
    public partial struct Units
    {
        private readonly string mName;
        private readonly double mMetersPerUnit;

        private Units(string iName, double iMetersPerUnit)
        {
            mName = iName;
            mMetersPerUnit = iMetersPerUnit;
        }

        public static Units Meters() { return new Units("Meters", 1); }
        public static Units Centimeters() { return new Units("Centimeters", 0.01); }
        public static Units Millimeters() { return new Units("Millimeters", 0.001); }
        public static Units Feet() { return new Units("Feet", 0.3048); }
        public static Units Inches() { return new Units("Inches", 0.0254); }

        /// <summary>Every unit FromName knows.</summary>
        private static Units[] sAllUnits = { Meters(), Centimeters(), Millimeters(), Feet(), Inches() };

        /// <summary>The unit's name, as FromName takes it.</summary>
        public string Name
        {
            get { return mName; }
        }

        /// <summary>The unit with this name (case-insensitive); null when there is none.</summary>
        public static Units? FromName(string iName)
        {
            foreach (Units units in sAllUnits)
            {
                if (string.Equals(units.mName, iName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return units;
                }
            }
            return null;
        }

        /// <summary>The factor that turns a value in iFrom into one in iTo.</summary>
        public static double GetConversionFactor(Units iFrom, Units iTo)
        {
            return iFrom.mMetersPerUnit / iTo.mMetersPerUnit;
        }

        public override string ToString()
        {
            return mName;
        }
    }
}
