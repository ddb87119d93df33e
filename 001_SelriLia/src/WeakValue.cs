using System;

namespace SelriLia
{
    //----------------------------------Weak Value----------------------------------

    /// <summary>
    /// Cover for the weak value object.
    /// </summary>
    public static partial class WeakValue
    {
        /// <summary>
        /// The weak value interface.
        /// </summary>
        public interface I
        {
            /// <summary>
            /// try to convert to a type.
            /// </summary>
            bool TryConvertTo<T2>(ref T2 strongValue);

            /// <summary>
            /// Tests if the two objects are going to share identical bytes.
            /// </summary>
            /// <param name="otherValue">the other value</param>
            /// <returns>true if identical, false otherwise.</returns>
            bool IsEqualTo(I otherValue);

            /// <summary>
            /// streams the object out to the writer.
            /// </summary>
            /// <param name="writer"></param>
            void StreamTo(MELROZOStream.Output.IRO writer);

            /// <summary>
            /// Returns the display name for this weak value.
            /// </summary>
            /// <returns>the display name.</returns>
            string GetDisplayName(MELROZOToStringOptions options);

            /// <summary>
            /// Type of the value that is held, as opposed to any type it can be converted to.
            /// </summary>
            System.Type GetStoredType();

            /// <summary>
            /// Type test against T that produces no value.
            /// </summary>
            bool IsA<T>();

            /// <summary>
            /// This overload takes a string manager rather than options, and it is unrelated to
            /// object.ToString(), which takes no arguments.
            /// </summary>
            string ToString(MELROZOToStringManager.IRO options);

            /// <summary>
            /// converts the stored value to a specified type
            /// </summary>
            /// <param name="type">the type to convert to</param>
            /// <returns>the innards of this converted to at type.</returns>
            object AsA(Type type);
        }
    }
}
