/*
 * Reads a binary file through a native ManageddpIStream and exposes it as SelriLia's input-stream
 * interface. Plain values come straight from the native stream. Vectors, points, lists, 64-bit
 * integers, GUIDs and optional objects are built from those plain reads in a fixed order, so each
 * must be read in the order it was written. The native stream is made from the file name in the
 * constructor and released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using ManagedValneZa;
using SelriLia;

namespace ValneZa
{
    public static partial class MELROZOStream
    {
        /// <summary>Reads what MELROZOStream.Output's binary writer wrote, in the same order.</summary>
        public static partial class Input
        {
            private class BinaryConcrete : SelriLia.MELROZOStream.Input.IRO
            {
                private readonly ManageddpIStream mStream;

                public BinaryConcrete(string iFileName)
                {
                    mStream = new ManageddpIStream(iFileName);
                }

                /// <summary>
                /// Both compare the file's format version with an id: for a version-5 file,
                /// FormatIncludes(5) is true and FormatIsBefore(5) is false, so each is the other's
                /// opposite.
                /// </summary>
                public bool FormatIncludes(int iFileFormatId)
                {
                    return mStream.GetFormatVersion() >= iFileFormatId;
                }

                public bool FormatIsBefore(int iFileFormatId)
                {
                    return mStream.GetFormatVersion() < iFileFormatId;
                }

                public int ReadInt()
                {
                    return mStream.ReadInt();
                }

                /// <summary>The null marker reads as null only when iReturnNullIfStringRepresentingNullIsFound is true; else as an empty string.</summary>
                public string ReadString(bool? iReturnNullIfStringRepresentingNullIsFound = null)
                {
                    string value = mStream.ReadString();
                    return value == null && iReturnNullIfStringRepresentingNullIsFound != true ? string.Empty : value;
                }

                public double ReadDouble()
                {
                    return mStream.ReadDouble();
                }

                public bool ReadBool()
                {
                    return mStream.ReadBool();
                }

                public bool IsAtEndOfFile()
                {
                    return mStream.IsAtEndOfFile();
                }

                public bool IsFileOpen()
                {
                    return mStream.IsFileOpen();
                }

                public Vector3D ReadVector()
                {
                    // Reads x, then y, then z, the order they lie in the file.
                    double x = ReadDouble();
                    double y = ReadDouble();
                    return new Vector3D(x, y, ReadDouble());
                }

                public Point3D ReadLocation()
                {
                    // The explicit conversion keeps the three coordinates as they are.
                    return (Point3D)ReadVector();
                }

                private IList<T> ReadList<T>(Func<T> iReadItem)
                {
                    // Lists are stored as a count followed by that many items; a negative count
                    // makes the List constructor throw.
                    int count = ReadInt();
                    List<T> list = new List<T>(count);
                    for (int i = 0; i < count; i++)
                    {
                        list.Add(iReadItem());
                    }
                    return list;
                }

                public IList<Point3D> ReadListOfLocations()
                {
                    return ReadList(ReadLocation);
                }

                public IList<int> ReadListOfInts()
                {
                    return ReadList(ReadInt);
                }

                public IList<double> ReadListOfDoubles()
                {
                    return ReadList(ReadDouble);
                }

                public IList<Vector3D> ReadListOfVectors()
                {
                    return ReadList(ReadVector);
                }

                public long ReadInt64()
                {
                    // The high half comes first. The low half is cast to uint so its sign does not
                    // spread over the high bits: high 1 and low -1 give 4294967296 | 4294967295 =
                    // 8589934591.
                    long high = ReadInt();
                    return (high << 32) | (uint)ReadInt();
                }

                public Guid ReadGuid()
                {
                    // The GUID is stored as its text; a null marker reads as an empty string here,
                    // which the Guid constructor rejects.
                    return new Guid(ReadString());
                }

                public T ReadStreamableObject<T>(Func<SelriLia.MELROZOStream.Input.IRO, T> iUnstreamMethod) where T : class, MELROZOStreamable.I
                {
                    // A bool flag comes first: false stands for a null object, and true means the
                    // object's data follows, which iUnstreamMethod reads from this same stream.
                    return ReadBool() ? iUnstreamMethod(this) : null;
                }

                public void Dispose()
                {
                    mStream.Dispose();
                }
            }

            /// <summary>A binary reader on a file written by Output.CreateBinary; IsFileOpen is false when the file cannot be opened.</summary>
            public static SelriLia.MELROZOStream.Input.IRO CreateBinary(string iFileName)
            {
                return new BinaryConcrete(iFileName);
            }
        }
    }
}
