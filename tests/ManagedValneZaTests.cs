/*
 * Exercises the native-backed wrappers: an int array, and the contract switch that sends native
 * contract failures to a managed action. It also covers a binary output stream read back by the
 * core input reader, and an exporter fed a native collection built by hand in unmanaged memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ManagedValneZa;
using Xunit;

// 008 ManagedValneZa (J23) over its native layer (Module1, C# over unmanaged memory).
public class ManagedValneZaTests
{
    [Fact]
    public void IntArray_AddsAndReadsBack()
    {
        using (var array = new ManagedIntArray())
        {
            for (int i = 0; i < 10; i++)
                array.AddInt(i * i);
            Assert.Equal(10, array.GetSize());
            Assert.Equal(81, array.GetIntAt(9));
            Assert.Equal(16, array.GetIntAt(4));
        }
    }

    [Fact]
    public void NativeContracts_SwitchAndRouteTheirMessagesToTheAction()
    {
        var messages = new List<string>();
        // Each contract message raised while contracts are on is added to the list.
        ManagedContractManager.SetContractAction(messages.Add);
        using (var array = new ManagedIntArray())
        {
            array.AddInt(7);
            ManagedContractManager.SetNativeContractsAreOn(true);
            Assert.True(ManagedContractManager.NativeContractsAreOn());
            // Index 3 in a one-element array: with contracts on, the read gives 0 and one message
            // names the position and the size.
            Assert.Equal(0, array.GetIntAt(3));
            Assert.Equal(new[] { "NativeIntArray::at: position 3 is outside the array of 1" }, messages);

            ManagedContractManager.SetNativeContractsAreOn(false);
            Assert.False(ManagedContractManager.NativeContractsAreOn());
            // With contracts off, the same bad read adds no message, so the list keeps its single
            // entry.
            array.GetIntAt(3);
            Assert.Single(messages);
        }
    }

    [Fact]
    public void OutputStream_WritesWhatTheCoreBinaryInputReadsBackInOrder()
    {
        string file = Path.GetTempFileName();
        using (var stream = new ManageddpOStream(file))
        {
            stream.WriteInt(-42);
            stream.WriteDouble(2.5e-3);
            stream.WriteBool(true);
            stream.WriteString("é-string");
            // A null string is written as well and is read back as null through ReadString(true)
            // below.
            stream.WriteString(null);
        }
        using (var reader = ValneZa.MELROZOStream.Input.CreateBinary(file))
        {
            // The written header carries the multi-threading format flag, so the reader reports
            // it.
            Assert.True(reader.FormatIncludes(ManagedFileVersionId.ADDED_USE_MULTI_THREADING_SPEED_UP_STREAMING));
            Assert.Equal(-42, reader.ReadInt());
            Assert.Equal(2.5e-3, reader.ReadDouble());
            Assert.True(reader.ReadBool());
            Assert.Equal("é-string", reader.ReadString());
            Assert.Null(reader.ReadString(true));
            Assert.True(reader.IsAtEndOfFile());
        }
        File.Delete(file);
        // CreateBinary on a deleted file gives a reader that is not open instead of throwing.
        using (var missing = ValneZa.MELROZOStream.Input.CreateBinary(file))
            Assert.False(missing.IsFileOpen());
    }

    [Fact]
    public void Exporter_WritesItsCollectionScaled()
    {
        // A native collection as the native side builds it: one triangle in a vector of doubles.
        IntPtr corners = Marshal.AllocHGlobal(9 * sizeof(double));
        Marshal.Copy(new double[] { 0, 0, 0, 1, 0, 0, 0, 2, 0 }, 0, corners, 9);
        // Three 8-byte pointers: the first points at the nine doubles, and the other two point
        // just past them, giving the layout the native vector is read with.
        IntPtr vector = Marshal.AllocHGlobal(24);
        Marshal.WriteIntPtr(vector, 0, corners);
        Marshal.WriteIntPtr(vector, 8, corners + 9 * sizeof(double));
        Marshal.WriteIntPtr(vector, 16, corners + 9 * sizeof(double));
        string file = Path.GetTempFileName();
        unsafe
        {
            using (var collection = new ManagedRenderDataCollection((NativeRenderDataCollection*)vector))
            using (var exporter = new ManagedExporter(1000))
            {
                // The empty second collection adds nothing; the call is expected to return 1, with
                // only the first collection holding a triangle.
                Assert.Equal(1, exporter.ExportTo(file, new List<ManagedRenderDataCollection> { collection, new ManagedRenderDataCollection() }));
            }
        }
        // The scale of 1000 is applied: corner (1,0,0) becomes "v 1000 0 0" and (0,2,0) becomes "v
        // 0 2000 0", and the face uses 1-based vertex indices.
        Assert.Equal(new[] { "g collection0", "v 0 0 0", "v 1000 0 0", "v 0 2000 0", "f 1 2 3" }, File.ReadAllLines(file));
        File.Delete(file);
    }
}
