using System.Collections.Generic;
using System.Windows.Media.Media3D;
using static SelriLia.MELROZOStream.Output.IExtensionForCSharpData;
using static SelriLia.MELROZOStream.Output.IdpOStream;

namespace SelriLia
{
    //--------------------Interface Extensions--------------------

    public static partial class MELROZOStream
    {
        public static partial class Output
        {
            /// <summary>
            /// An interface that declares my extensions so i can use intellisense to only see the things that
            /// are for this writer.
            /// </summary>
            public interface IExtensionForCSharpData
            {
                /// <summary>
                /// Write a vector as a format string.
                /// </summary>
                /// <param name="iVector">the vector</param>
                void WriteVector(Vector3D iVector);

                /// <summary>
                /// Write the location.
                /// </summary>
                /// <param name="position">the position</param>
                void WriteLocation(Point3D position);

                /// <summary>
                /// Write a collection of locations.
                /// </summary>
                /// <param name="positions">the positions</param>
                void WriteListOfLocations(IList<Point3D> positions);

                /// <summary>
                /// Write a collection of vectors
                /// </summary>
                /// <param name="vectors">the vectors</param>
                void WriteListOfVectors(IList<Vector3D> vectors);

                /// <summary>
                /// Write a collection of integers
                /// </summary>
                /// <param name="integers">the ints</param>
                void WriteListOfIntegers(IList<int> integers);

                /// <summary>
                /// Write a collection of doubles.
                /// </summary>
                /// <param name="listOfDoubles">The list of doubles</param>
                void WriteListOfDoubles(IList<double> listOfDoubles);

                ///<summary>write an int64</summary>
                void WriteInt64(long value);

                /// <summary>
                /// Write a guid.
                /// </summary>
                /// <param name="id">the guid</param>
                void WriteGuid(System.Guid id);

                /// <summary>
                /// Write an object to the writer
                /// </summary>
                /// <param name="iObjectToStream">the object to stream</param>
                void WriteStreamableObject(MELROZOStreamable.I iObjectToStream);
            }

            /// <summary>
            /// The basic writer for primitive values.
            /// </summary>
            public interface IdpOStream : System.IDisposable
            {
                /// <summary>
                /// Write a stringerized value.
                /// </summary>
                /// <param name="writeString">the string to write</param>
                /// <param name="iReplaceNullStringsWithStringRepresentingNull">When writing strings, null strings can be written as a string representing a null value.</param>
                void WriteString(string writeString, bool? iReplaceNullStringsWithStringRepresentingNull = null);

                ///<summary>write an int</summary>
                void WriteInt(int value);

                /// <summary>
                /// Write a double.
                /// </summary>
                void WriteDouble(double iValue);

                /// <summary>
                /// Write a bool
                /// </summary>
                void WriteBool(bool iValue);
            }
        }
    }
}
