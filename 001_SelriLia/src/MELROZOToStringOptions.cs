/*
 * Formatting settings for display strings; Angle.ConvertToDisplayStringDefault reads AngularUnits,
 * AppendAngularUnits and DoubleStringOptions. A new instance gives degrees, a unit suffix and
 * three decimals through "N3".
 */
namespace SelriLia
{
    public class MELROZOToStringOptions
    {
        public bool AbbreviateUnits { get; set; }
        public Angle.Unit AngularUnits { get; set; }
        public bool AppendAngularUnits { get; set; }
        public bool AppendUnits { get; set; }
        public string DoubleStringOptions { get; set; }
        public string IntegerOptionString { get; set; }

        public MELROZOToStringOptions()
        {
            AbbreviateUnits = true;
            AngularUnits = Angle.Unit.DEGREES;
            AppendUnits = true;
            AppendAngularUnits = true;
            DoubleStringOptions = "N3";
            IntegerOptionString = "";
        }
    }
}
