using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using ManagedValneZa;
using SelriLia;

namespace ValneZa
{
    /// <summary>
    /// The core's file streams (SelriLia.MELROZOStream names the interfaces). The binary ones go
    /// through ManagedValneZa's native dp streams: the file starts with the format version, then the
    /// values in write order (layout in ManagedValneZa's Module1). The C# data are written as
    /// primitives: a location or vector as x, y, z doubles; a list as an int count and its items; an
    /// int64 as two ints (high, low); a Guid as its string; a streamable object
    /// as a bool (false for null), then what it writes.
    /// </summary>
    public static partial class MELROZOStream
    {
        public static partial class Output
        {
            private class BinaryConcrete : SelriLia.MELROZOStream.Output.IRO
            {
                private readonly ManageddpOStream mStream;

                public BinaryConcrete(string iFileName)
                {
                    mStream = new ManageddpOStream(iFileName);
                }

                /// <summary>A null string is written as the null marker only when iReplaceNullStringsWithStringRepresentingNull is true; else as an empty string.</summary>
                public void WriteString(string writeString, bool? iReplaceNullStringsWithStringRepresentingNull = null)
                {
                    mStream.WriteString(writeString == null && iReplaceNullStringsWithStringRepresentingNull != true ? string.Empty : writeString);
                }

                public void WriteInt(int value)
                {
                    mStream.WriteInt(value);
                }

                public void WriteDouble(double iValue)
                {
                    mStream.WriteDouble(iValue);
                }

                public void WriteBool(bool iValue)
                {
                    mStream.WriteBool(iValue);
                }

                public void WriteVector(Vector3D iVector)
                {
                    WriteDouble(iVector.X);
                    WriteDouble(iVector.Y);
                    WriteDouble(iVector.Z);
                }

                public void WriteLocation(Point3D position)
                {
                    WriteVector((Vector3D)position);
                }

                private void WriteList<T>(IList<T> iItems, Action<T> iWriteItem)
                {
                    WriteInt(iItems.Count);
                    foreach (T item in iItems)
                    {
                        iWriteItem(item);
                    }
                }

                public void WriteListOfLocations(IList<Point3D> positions)
                {
                    WriteList(positions, WriteLocation);
                }

                public void WriteListOfVectors(IList<Vector3D> vectors)
                {
                    WriteList(vectors, WriteVector);
                }

                public void WriteListOfIntegers(IList<int> integers)
                {
                    WriteList(integers, WriteInt);
                }

                public void WriteListOfDoubles(IList<double> listOfDoubles)
                {
                    WriteList(listOfDoubles, WriteDouble);
                }

                public void WriteInt64(long value)
                {
                    WriteInt((int)(value >> 32));
                    WriteInt((int)value);
                }

                public void WriteGuid(Guid id)
                {
                    WriteString(id.ToString());
                }

                public void WriteStreamableObject(MELROZOStreamable.I iObjectToStream)
                {
                    WriteBool(iObjectToStream != null);
                    if (iObjectToStream != null)
                    {
                        iObjectToStream.StreamTo(this);
                    }
                }

                public void Dispose()
                {
                    mStream.Dispose();
                }
            }

            /// <summary>A binary writer on a new (or emptied) file; dispose it to close the file.</summary>
            public static SelriLia.MELROZOStream.Output.IRO CreateBinary(string iFileName)
            {
                return new BinaryConcrete(iFileName);
            }
        }
    }
}
