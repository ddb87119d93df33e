using System;
using System.Windows.Media.Media3D;
using System.Linq;

namespace SelriLia
{
    public static partial class WeakValue
    {
        /// <summary>
        /// This is a delegate that represents a method that tries to convert some value to some output value.
        /// </summary>
        /// <typeparam name="InputType">The input type to convert from.</typeparam>
        /// <typeparam name="OutputType">The output type to convert to.</typeparam>
        /// <param name="iValue">The input value.</param>
        /// <param name="oValue">The output value.</param>
        /// <returns>True if the conversion succeeds.</returns>
        public delegate Boolean TryConvert<InputType, OutputType>(InputType iValue, out OutputType oValue);
    }
}
