using System;
using System.Windows.Media.Media3D;

namespace SelriLia
{
    /// <summary>
    /// StringManager that uses a simple if else structure to tell the user how to create a string for any type.
    /// </summary>
    public static class MELROZOToStringManager
    {
        /// <summary>
        /// Read side of the string manager, used to turn values of any type into text.
        /// </summary>
        public interface IRO
        {
            /// <summary>
            /// Generates a string to best represent iValue.
            /// </summary>
            /// <typeparam name="T"></typeparam>
            /// <param name="iValue"></param>
            /// <returns></returns>
            string ToString<T>(T iValue);

            /// <summary>
            /// A registered stringer takes the value plus options and returns its text, and it is
            /// held by this instance only.
            /// </summary>
            void RegisterToStringMethodForThisInstanceOnly<T>(Func<T, MELROZOToStringOptions, string> stringerMethod);
        }
    }
}
