/*
 * Adds more length units and a short symbol for each named unit; FromName searches only sAllUnits,
 * which does not hold these six.
 */
namespace ValneZa
{
    public partial struct Units
    {
        public static Units Yards() { return new Units("Yards", 0.9144); }
        public static Units Kilometers() { return new Units("Kilometers", 1000); }
        public static Units Miles() { return new Units("Miles", 1609.344); }
        public static Units MicroMeters() { return new Units("Micrometers", 1e-6); }
        /// <summary>
        /// One mil is a thousandth of an inch: 0.0254 / 1000 = 2.54e-5 m, so
        /// GetConversionFactor(Mils, Millimeters) = 2.54e-5 / 0.001 = 0.0254.
        /// </summary>
        public static Units Mils() { return new Units("Mils", 2.54e-5); }
        public static Units Microinches() { return new Units("Microinches", 2.54e-8); }

        /// <summary>The unit's short symbol, as shown after a value (m, mm, ft, ...).</summary>
        public string Abbreviation
        {
            get
            {
                // Matches the exact stored name, so default(Units), whose name is null, and any
                // unlisted name give an empty string.
                switch (mName)
                {
                    case "Meters": return "m";
                    case "Centimeters": return "cm";
                    case "Millimeters": return "mm";
                    case "Feet": return "ft";
                    case "Inches": return "in";
                    case "Yards": return "yd";
                    case "Kilometers": return "km";
                    case "Miles": return "mi";
                    case "Micrometers": return "\u00B5m";
                    case "Mils": return "mil";
                    case "Microinches": return "\u00B5in";
                    default: return string.Empty;
                }
            }
        }
    }
}
