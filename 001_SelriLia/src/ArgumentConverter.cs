namespace SelriLia
{
    public static partial class ArgumentConverter<T>
    {
        /// <summary>
        /// Two-way conversion between strings and T; CanConvert lets callers test a string before
        /// calling ConvertToT.
        /// </summary>
        public interface I : IRO
        {
            /// <summary>
            /// Converts the specified value to T
            /// </summary>
            /// <param name="iValue"></param>
            /// <returns></returns>
            T ConvertToT(string iValue);

            /// <summary>
            /// determines if the string can be converted to a T type.
            /// </summary>
            /// <param name="iValue"></param>
            /// <returns></returns>
            bool CanConvert(string iValue);

            /// <summary>
            /// Converts the specified argument from T
            /// </summary>
            /// <param name="iArgument"></param>
            /// <returns></returns>
            string ConvertFromT(T iArgument);
        }
    }
}
