/*
 * Wraps any object and turns it into a typed value on request. AsA returns the held value
 * unchanged when it is null or already an instance of the asked type. Otherwise it tries
 * invariant-culture Convert.ChangeType and yields null on any failure. TryConvertTo and IsEqualTo
 * build on that conversion; streaming writes invariant text and display uses current-culture text.
 */
using System;
using System.Globalization;

namespace SelriLia
{
    public static partial class WeakValue
    {
        /// <summary>
        /// Holds any value, for example a script argument, and converts it on demand: a value of
        /// the asked type is used as is, and other convertible values go through invariant-culture
        /// conversion.
        /// </summary>
        public static I Create(object iValue)
        {
            return new Concrete(iValue);
        }

        private class Concrete : I
        {
            private readonly object mValue;

            public Concrete(object iValue)
            {
                mValue = iValue;
            }

            public bool TryConvertTo<T2>(ref T2 strongValue)
            {
                // The runtime type of a non-null ref argument wins over T2, so an object-typed
                // variable holding an int asks for Int32, not Object.
                object converted = AsA(strongValue != null ? strongValue.GetType() : typeof(T2));
                // Null here means either a failed conversion or a held null; both report false and
                // leave strongValue unchanged.
                if (converted == null)
                {
                    return false;
                }
                strongValue = (T2)converted;
                return true;
            }

            public object AsA(Type type)
            {
                if (mValue == null || type.IsInstanceOfType(mValue))
                {
                    return mValue;
                }
                try
                {
                    return Convert.ChangeType(mValue, type, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            public bool IsEqualTo(I otherValue)
            {
                // Converts the other value to this value's stored type before comparing, so a
                // stored 5 (int) equals a held string "5". With nothing stored, the other value is
                // asked for as object and matches only if it is null too.
                return otherValue != null && Equals(mValue, otherValue.AsA(GetStoredType() ?? typeof(object)));
            }

            public void StreamTo(MELROZOStream.Output.IRO writer)
            {
                // Invariant culture keeps the written text independent of the user's locale; a
                // null value is written as an empty string.
                writer.WriteString(Convert.ToString(mValue, CultureInfo.InvariantCulture), true);
            }

            public string GetDisplayName(MELROZOToStringOptions options)
            {
                return Convert.ToString(mValue, CultureInfo.CurrentCulture);
            }

            public Type GetStoredType()
            {
                return mValue?.GetType();
            }

            public bool IsA<T>()
            {
                return mValue is T;
            }

            public string ToString(MELROZOToStringManager.IRO options)
            {
                return options.ToString(mValue);
            }
        }
    }
}
