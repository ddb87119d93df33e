using System.Collections.Generic;
using System.Windows.Media.Media3D;
using static SelriLia.MELROZOStream.Input.IExtensionForCSharpData;
using static SelriLia.MELROZOStream.Input.IdpIStream;

namespace SelriLia
{
    //--------------------Interface Extensions--------------------

    public static partial class MELROZOStream
    {
        public static partial class Input
        {
            /// <summary>
            /// Values must be read with the same types and in the same order as they were written,
            /// since none of these reads takes a key. Dispose it, for example with using, when
            /// done.
            /// </summary>
            public interface IdpIStream : System.IDisposable
            {

                bool FormatIncludes(int iFileFormatId);
                bool FormatIsBefore(int iFileFormatId);
                int ReadInt();
                /// <summary>
                /// Pass true to get null back for a string that was written as the null marker;
                /// null leaves the behaviour to the implementation.
                /// </summary>
                string ReadString(bool? iReturnNullIfStringRepresentingNullIsFound = null);
                double ReadDouble();
                bool ReadBool();
                /// <summary>
                /// Check this before each read when the number of remaining records is not known in
                /// advance.
                /// </summary>
                bool IsAtEndOfFile();
                bool IsFileOpen();
            }

            /// <summary>
            /// An interface that declares my extensions so i can use intellisense to only see the things that
            /// are for this writer.
            /// </summary>
            public interface IExtensionForCSharpData
            {
                /// <summary>
                /// Read a vector as a format string.
                /// </summary>
                /// <returns>the write string for the vector.</returns>
                Vector3D ReadVector();

                /// <summary>
                /// Read the location.
                /// </summary>
                /// <returns></returns>
                Point3D ReadLocation();

                /// <summary>
                /// Read a collection of locations.
                /// </summary>
                /// <returns></returns>
                IList<Point3D> ReadListOfLocations();

                /// <summary>
                /// Read a collection of intergers.
                /// </summary>
                /// <returns></returns>
                IList<int> ReadListOfInts();

                /// <summary>
                /// Read a collection of doubles.
                /// </summary>
                /// <returns>the write string</returns>
                IList<double> ReadListOfDoubles();

                /// <summary>
                /// Read in a list of vectors.
                /// </summary>
                /// <returns>a collection of vectors.</returns>
                IList<Vector3D> ReadListOfVectors();

                /// <summary>
                /// Read an int64
                /// </summary>
                /// <returns></returns>
                long ReadInt64();

                /// <summary>
                /// Read a guid.
                /// </summary>
                /// <returns></returns>
                System.Guid ReadGuid();

                /// <summary>
                /// Read an object from the reader.
                /// </summary>
                /// <param name="iUnstreamMethod">the method for getting an object from its streamed state.</param>
                T ReadStreamableObject<T>(System.Func<IRO, T> iUnstreamMethod) where T : class, MELROZOStreamable.I;
            }
        }
    }
}
