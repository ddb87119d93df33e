/*
 * Represents an angle as a raw value plus the unit it was given in, and converts to radians or
 * degrees only when GetValueIn is asked. Every text path (ToString, ConvertToDisplayStringDefault)
 * goes through GetValueIn and then appends a unit suffix, and TryParse reads that suffix back to
 * pick the unit. StreamTo and UnstreamFrom work as a pair: a double followed by the enum name as
 * text, read in the same order it was written.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelriLia
{
    public struct Angle : IEquatable<Angle>
    {
        public static string DEGREE_SYMBOL = char.ConvertFromUtf32(176);

        private static string RADIANS_SYMBOL = " radians";

        /// <summary>
        /// Multiplying degrees by this gives radians and dividing radians by it gives degrees, e.g.
        /// 180 × π/180 = π ≈ 3.14159.
        /// </summary>
        private static readonly double sConversionFactorFromDegreesToRadians = Math.PI / 180.0;

        public enum Unit
        {
            RADIANS = 0,
            DEGREES = 1,
        }

        /// <summary>
        /// Kept in whatever unit the constructor received, with no normalisation, so 720 degrees
        /// stays 720. A default Angle is 0 radians because RADIANS is 0.
        /// </summary>
        private double mValue;
        private Unit mUnit;

        public Angle(double value, Unit unit)
        {
            mValue = value;
            mUnit = unit;
        }

        public override string ToString()
        {
            // Shows degrees with the unit suffix; an empty format string gives the default double
            // formatting.
            return ToString(string.Empty, Unit.DEGREES, true);
        }

        public string ToString(string DoubleValueOption, Unit whichUnits, bool AddUnitSymbol)
        {
            double valueInGivenUnits = GetValueIn(whichUnits);

            // Format and culture follow double.ToString, so "N3" turns 28.6479 into 28.648 with
            // the current culture's separators.
            string result = valueInGivenUnits.ToString(DoubleValueOption);

            if (AddUnitSymbol)
            {
                switch (whichUnits)
                {
                    case Unit.RADIANS:
                        result = result + RADIANS_SYMBOL;
                        break;
                    case Unit.DEGREES:
                        result = result + DEGREE_SYMBOL;
                        break;
                    default:
                        CONTRACTS.Fail("unexpected answer");
                        break;
                }
            }
            return result;
        }


        /// <summary>
        /// Must read the fields in the order StreamTo writes them: the double first, then the unit
        /// name. The name is matched against each enum member's ToString. If nothing matches and
        /// contracts are off, the assert only logs and GetValueOrDefault yields RADIANS.
        /// </summary>
        public static Angle UnstreamFrom(MELROZOStream.Input.IRO reader)
        {
            double valueIn = reader.ReadDouble();
            string name = reader.ReadString();
            Unit? result = null;

            foreach (Angle.Unit now in Enum.GetValues(typeof(Angle.Unit)))
            {
                if (name == now.ToString())
                {
                    result = now;
                }
            }
            CONTRACTS.Assert(result.HasValue, "must have expected value");
            return new Angle(valueIn, result.GetValueOrDefault());
        }

        /// <summary>
        /// With default MELROZOToStringOptions (degrees, "N3", suffix on), an angle of 0.5 radians
        /// becomes 28.648 followed by DEGREE_SYMBOL.
        /// </summary>
        public static string ConvertToDisplayStringDefault(Angle arg, MELROZOToStringOptions options)
        {
            bool addUnitSymbol = options.AppendAngularUnits;
            Unit whichUnits = options.AngularUnits;
            string precision = options.DoubleStringOptions;

            return arg.ToString(precision, whichUnits, addUnitSymbol);
        }

        /// <summary>
        /// The radians suffix is checked first and includes its leading space, so "1.5 radians"
        /// parses as 1.5 radians, while "1.5radians" matches neither suffix and fails. Every
        /// occurrence of the suffix is removed before double.TryParse, which uses the current
        /// culture. On failure oValue is a default Angle. iValue must not be null.
        /// </summary>
        public static bool TryParse(string iValue, out Angle oValue)
        {
            Unit? unit = null;
            string internalValue = null;
            if(iValue.Contains(RADIANS_SYMBOL))
            {
                internalValue = iValue.Replace(RADIANS_SYMBOL, string.Empty);
                unit = Unit.RADIANS;
            }
            else if(iValue.Contains(DEGREE_SYMBOL))
            {
                internalValue = iValue.Replace(DEGREE_SYMBOL, string.Empty);
                unit = Unit.DEGREES;
            }
            else
            {
                oValue = new Angle();
                return false;
            }

            CONTRACTS.Assert(unit.HasValue, "must be assigned");
            double parsedDoubleValue;
            bool doubleParseSuccessful = double.TryParse(internalValue, out parsedDoubleValue);
            if (doubleParseSuccessful)
            {
                oValue = new Angle(parsedDoubleValue, unit.Value);
                return true;
            }
            else
            {
                oValue = new Angle();
                return false;
            }
        }

        /// <summary>
        /// Writes the unit as its enum name, which is the form UnstreamFrom matches against.
        /// </summary>
        public void StreamTo(MELROZOStream.Output.IRO writer)
        {
            writer.WriteDouble(mValue);
            writer.WriteString(mUnit.ToString());
        }

        public double GetValueIn(Unit outputUnits)
        {
            double outputValue;
            // No conversion is done when the units match, so the stored value comes back exactly.
            if (outputUnits == mUnit)
            {//same;
                return mValue;
            }
            else
            {
                // The asserts check the direction of the conversion: degrees to radians shrinks
                // the magnitude (180 becomes about 3.14159), and radians to degrees grows it.
                if (mUnit == Unit.DEGREES)
                {
                    CONTRACTS.Assert(outputUnits == Unit.RADIANS, "must be different");
                    outputValue = mValue * sConversionFactorFromDegreesToRadians;
                    // A zero angle stays zero, so the magnitudes may be equal.
                    CONTRACTS.Assert(Math.Abs(outputValue) <= Math.Abs(mValue), "If internal units are degrees, then the magnitude of the output angle (in radians) should be less than the magnitude of the internal angle (in degrees).");
                    return outputValue;
                }
                else if (mUnit == Unit.RADIANS)
                {
                    CONTRACTS.Assert(outputUnits == Unit.DEGREES, "must be different");
                    outputValue = mValue / sConversionFactorFromDegreesToRadians;
                    CONTRACTS.Assert(Math.Abs(outputValue) >= Math.Abs(mValue), "If internal units are radians, then the magnitude of the output angle (in degrees) should be greater than the magnitude of the internal angle (in radians).");
                    return outputValue;
                }
                else
                {
                    CONTRACTS.Fail("unexpected case");
                    CONTRACTS.Fail("should not be here");
                    return mValue;
                }
            }
        }

        /// <summary>
        /// Returns true only when both units match and the raw values are equal under exact double
        /// comparison; no conversion between units is done.
        /// </summary>
        public bool Equals(Angle other)
        {
            bool same = mUnit == other.mUnit;
            if (!same)
            {
                CONTRACTS.Fail("This code is not correct: 180 degrees == PI radians will give the wrong answer here.  Angle sbhould NOT implement IEquatable without an excellent reason to do so.  Instead there should be an IsAlmostEqualTo");
                return false;
            }
            return this.mValue == other.mValue;
        }
    }
}
