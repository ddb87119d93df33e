using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ManagedValneZa;
using std;

/// <summary>
/// The native layer of ManagedValneZa, written in C# over unmanaged memory: the allocator, the
/// contract flags and the contract message route, the int array, the render data collection and
/// its exporter, and the binary file streams. A stream file starts with the format version
/// (ManagedFileVersionId.GetCurrentFileVersion() when written), then holds the values in write
/// order, little-endian: int 4 bytes, double 8 bytes (IEEE), bool 1 byte (0 or 1), string an int
/// count of UTF-8 bytes and the bytes (count -1 for a null string).
/// </summary>
internal static unsafe class Module1
{
    /// <summary>gContractChecksOn and gContractWarningChecksOn: one native byte each, 0 is off.</summary>
    internal static bool* __imp_gContractChecksOn;
    internal static bool* __imp_gContractWarningChecksOn;

    /// <summary>The native side's pointer to the function that takes contract messages (null: none).</summary>
    private static delegate* unmanaged[Stdcall]<NarrowString*, void> sContractReporter;

    static Module1()
    {
        __imp_gContractChecksOn = (bool*)@new(1ul);
        __imp_gContractWarningChecksOn = (bool*)@new(1ul);
        *__imp_gContractChecksOn = false;
        *__imp_gContractWarningChecksOn = false;
    }

    /// <summary>operator new</summary>
    internal static void* @new(ulong iSize)
    {
        return (void*)Marshal.AllocHGlobal((IntPtr)(long)iSize);
    }

    /// <summary>sized operator delete</summary>
    internal static void delete(void* iMemory, ulong iSize)
    {
        Marshal.FreeHGlobal((IntPtr)iMemory);
    }

    /// <summary>Hands native contract messages to this function pointer (a ReportManagedContract).</summary>
    internal static void SetContractReporter(IntPtr iReporter)
    {
        sContractReporter = (delegate* unmanaged[Stdcall]<NarrowString*, void>)iReporter;
    }

    /// <summary>A failed native contract check: when checks are on, the message goes to the reporter.</summary>
    internal static void ReportContractFailure(string iMessage)
    {
        if (*__imp_gContractChecksOn && sContractReporter != null)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(iMessage);
            fixed (byte* data = bytes)
            {
                NarrowString message = new NarrowString { mData = data, mLength = bytes.Length };
                sContractReporter(&message);
            }
        }
    }

    /// <summary>std::string to System.String</summary>
    internal static string ToManagedString(NarrowString* iString)
    {
        return new string((sbyte*)iString->mData, 0, (int)iString->mLength, Encoding.UTF8);
    }

    //------------------------------------------------------------------ NativeIntArray

    /// <summary>NativeIntArray::NativeIntArray (empty)</summary>
    internal static NativeIntArray* ConstructIntArray(NativeIntArray* iArray)
    {
        iArray->mBegin = iArray->mEnd = iArray->mCapacityEnd = null;
        return iArray;
    }

    /// <summary>NativeIntArray::~NativeIntArray</summary>
    internal static void DestroyIntArray(NativeIntArray* iArray)
    {
        if (iArray->mBegin != null)
            Marshal.FreeHGlobal((IntPtr)iArray->mBegin);
        iArray->mBegin = iArray->mEnd = iArray->mCapacityEnd = null;
    }

    /// <summary>NativeIntArray::push_back (the buffer doubles when full)</summary>
    internal static void IntArrayPushBack(NativeIntArray* iArray, int iValue)
    {
        long count = iArray->mEnd - iArray->mBegin;
        if (iArray->mEnd == iArray->mCapacityEnd)
        {
            long capacity = Math.Max(4, 2 * count);
            IntPtr grown = iArray->mBegin == null
                ? Marshal.AllocHGlobal((IntPtr)(capacity * sizeof(int)))
                : Marshal.ReAllocHGlobal((IntPtr)iArray->mBegin, (IntPtr)(capacity * sizeof(int)));
            iArray->mBegin = (int*)grown;
            iArray->mEnd = iArray->mBegin + count;
            iArray->mCapacityEnd = iArray->mBegin + capacity;
        }
        *iArray->mEnd++ = iValue;
    }

    /// <summary>NativeIntArray::size</summary>
    internal static int GetIntArraySize(NativeIntArray* iArray)
    {
        return (int)(iArray->mEnd - iArray->mBegin);
    }

    /// <summary>NativeIntArray::at (0 and a contract message for a position outside the array)</summary>
    internal static int GetIntArrayValueAt(NativeIntArray* iArray, int iPosition)
    {
        bool inside = 0 <= iPosition && iPosition < GetIntArraySize(iArray);
        if (!inside)
            ReportContractFailure("NativeIntArray::at: position " + iPosition + " is outside the array of " + GetIntArraySize(iArray));
        return inside ? iArray->mBegin[iPosition] : 0;
    }

    //------------------------------------------------------------------ other native objects

    /// <summary>MELROZOCommandProcessLogger::~MELROZOCommandProcessLogger (holds nothing to free)</summary>
    internal static void DestroyCommandProcessLogger(MELROZOCommandProcessLogger* iLogger)
    {
    }

    /// <summary>NativeRenderDataCollection::~NativeRenderDataCollection</summary>
    internal static void DestroyRenderDataCollection(NativeRenderDataCollection* iData)
    {
        if (iData->mBegin != null)
            Marshal.FreeHGlobal((IntPtr)iData->mBegin);
        iData->mBegin = iData->mEnd = iData->mCapacityEnd = null;
    }

    /// <summary>
    /// Exporter::ExportTo: writes the triangles of the collections to a Wavefront OBJ file (one
    /// group per collection, coordinates times iUnitConversion); gives the number of triangles.
    /// </summary>
    internal static int ExportRenderData(string iFileName, NativeRenderDataCollection*[] iCollections, double iUnitConversion)
    {
        int triangles = 0;
        using (StreamWriter writer = new StreamWriter(iFileName))
        {
            for (int c = 0; c < iCollections.Length; c++)
            {
                if (iCollections[c] == null)
                    continue;
                writer.WriteLine("g collection" + c);
                for (double* corner = iCollections[c]->mBegin; corner + 8 < iCollections[c]->mEnd; corner += 9)
                {
                    for (int i = 0; i < 9; i += 3)
                        writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", corner[i] * iUnitConversion, corner[i + 1] * iUnitConversion, corner[i + 2] * iUnitConversion));
                    triangles++;
                    writer.WriteLine("f " + (3 * triangles - 2) + " " + (3 * triangles - 1) + " " + 3 * triangles);
                }
            }
        }
        return triangles;
    }

    //------------------------------------------------------------------ binary streams

    private static FileStream FileOf(dpStream* iStream)
    {
        return iStream->mFile == IntPtr.Zero ? null : (FileStream)GCHandle.FromIntPtr(iStream->mFile).Target;
    }

    /// <summary>dpStream::~dpStream: closes the file</summary>
    internal static void DestroyStream(dpStream* iStream)
    {
        if (iStream->mFile != IntPtr.Zero)
        {
            FileOf(iStream).Dispose();
            GCHandle.FromIntPtr(iStream->mFile).Free();
            iStream->mFile = IntPtr.Zero;
        }
    }

    /// <summary>dpOStream::dpOStream(file): creates the file and writes the format version</summary>
    internal static dpOStream* ConstructOutputStream(dpOStream* iStream, string iFileName)
    {
        iStream->mStream.mFile = GCHandle.ToIntPtr(GCHandle.Alloc(new FileStream(iFileName, FileMode.Create, FileAccess.Write)));
        iStream->mStream.mFormatVersion = ManagedFileVersionId.GetCurrentFileVersion();
        WriteInt(iStream, iStream->mStream.mFormatVersion, false);
        return iStream;
    }

    /// <summary>dpOStream::~dpOStream: pushes the written bytes to the file</summary>
    internal static void DestroyOutputStream(dpOStream* iStream)
    {
        FileStream file = FileOf(&iStream->mStream);
        if (file != null)
            file.Flush();
    }

    private static void Write(dpOStream* iStream, byte[] iBytes, bool iFlush)
    {
        FileStream file = FileOf(&iStream->mStream);
        file.Write(iBytes, 0, iBytes.Length);
        if (iFlush)
            file.Flush();
    }

    /// <summary>dpOStream::Write(int, flush)</summary>
    internal static void WriteInt(dpOStream* iStream, int iValue, bool iFlush)
    {
        Write(iStream, BitConverter.GetBytes(iValue), iFlush);
    }

    /// <summary>dpOStream::Write(double, flush)</summary>
    internal static void WriteDouble(dpOStream* iStream, double iValue, bool iFlush)
    {
        Write(iStream, BitConverter.GetBytes(iValue), iFlush);
    }

    /// <summary>dpOStream::Write(bool, flush)</summary>
    internal static void WriteBool(dpOStream* iStream, bool iValue, bool iFlush)
    {
        Write(iStream, new[] { iValue ? (byte)1 : (byte)0 }, iFlush);
    }

    /// <summary>dpOStream::Write(string, flush)</summary>
    internal static void WriteString(dpOStream* iStream, string iValue, bool iFlush)
    {
        byte[] bytes = iValue == null ? new byte[0] : Encoding.UTF8.GetBytes(iValue);
        WriteInt(iStream, iValue == null ? -1 : bytes.Length, false);
        Write(iStream, bytes, iFlush);
    }

    /// <summary>dpIStream::dpIStream(file): opens the file and reads the format version; a file that cannot be opened leaves the stream closed</summary>
    internal static dpIStream* ConstructInputStream(dpIStream* iStream, string iFileName)
    {
        iStream->mStream.mFile = IntPtr.Zero;
        iStream->mStream.mFormatVersion = 0;
        if (System.IO.File.Exists(iFileName))
        {
            iStream->mStream.mFile = GCHandle.ToIntPtr(GCHandle.Alloc(new FileStream(iFileName, FileMode.Open, FileAccess.Read)));
            iStream->mStream.mFormatVersion = ReadInt(iStream);
        }
        return iStream;
    }

    /// <summary>dpIStream::~dpIStream (the file is closed by dpStream's destructor)</summary>
    internal static void DestroyInputStream(dpIStream* iStream)
    {
    }

    private static byte[] Read(dpIStream* iStream, int iCount)
    {
        byte[] bytes = new byte[iCount];
        FileStream file = FileOf(&iStream->mStream);
        int read = file == null ? 0 : file.Read(bytes, 0, iCount);
        if (read != iCount)
            ReportContractFailure("dpIStream: read past the end of the file");
        return bytes;
    }

    /// <summary>dpIStream::ReadInt</summary>
    internal static int ReadInt(dpIStream* iStream)
    {
        return BitConverter.ToInt32(Read(iStream, 4), 0);
    }

    /// <summary>dpIStream::ReadDouble</summary>
    internal static double ReadDouble(dpIStream* iStream)
    {
        return BitConverter.ToDouble(Read(iStream, 8), 0);
    }

    /// <summary>dpIStream::ReadBool</summary>
    internal static bool ReadBool(dpIStream* iStream)
    {
        return Read(iStream, 1)[0] != 0;
    }

    /// <summary>dpIStream::ReadString (null for a string written as null)</summary>
    internal static string ReadString(dpIStream* iStream)
    {
        int count = ReadInt(iStream);
        return count < 0 ? null : Encoding.UTF8.GetString(Read(iStream, count));
    }

    /// <summary>dpIStream::IsAtEndOfFile (a closed stream is at its end)</summary>
    internal static bool IsAtEndOfFile(dpIStream* iStream)
    {
        FileStream file = FileOf(&iStream->mStream);
        return file == null || file.Position >= file.Length;
    }

    /// <summary>dpStream::IsOpen</summary>
    internal static bool IsStreamOpen(dpStream* iStream)
    {
        return iStream->mFile != IntPtr.Zero;
    }

    /// <summary>dpStream::GetFormatVersion</summary>
    internal static int GetFormatVersion(dpStream* iStream)
    {
        return iStream->mFormatVersion;
    }
}
