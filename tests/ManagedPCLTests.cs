/*
 * Checks the managed wrappers by reading their native objects directly. NativeOf reads each
 * wrapper's single pointer field through a small emitted method, and the tests compare the bytes
 * that the setters wrote at that pointer. They also check that calling Dispose twice leaves the
 * pointer null. The iteration-data test also checks that the wrapper keeps its file locked until
 * disposal.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using ManagedPCL;
using Xunit;

// 009 ManagedPCL over its native layer (Module1 and the native objects, C# over unmanaged memory).
public class ManagedPCLTests
{
    /// <summary>The native object the wrapper holds (its one pointer field, read by IL: Mono's reflection boxes pointers as 0); null once released.</summary>
    static unsafe byte* NativeOf(object iWrapper)
    {
        // Single throws unless the wrapper has exactly one pointer-typed instance field, so a
        // second one would break every test here.
        FieldInfo field = iWrapper.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Single(f => f.FieldType.IsPointer);
        // The declaring type is the owner and skipVisibility is true, so the emitted IL may read
        // the private field; the pointer comes back as an IntPtr and is cast.
        var read = new DynamicMethod("NativeOf", typeof(IntPtr), new[] { typeof(object) }, field.DeclaringType, true);
        ILGenerator il = read.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldfld, field);
        il.Emit(OpCodes.Ret);
        return (byte*)(IntPtr)read.Invoke(null, new[] { iWrapper });
    }

    [Fact]
    public unsafe void RegistrationEngineAndGuessGenerator_SetTheirNativeObjectsAndReleaseThemOnce()
    {
        var engine = new ManagedPCLRegistrationEngine();
        engine.SetBoundingBoxDimensions(1.5, 2, -3);
        // The engine's native object begins with three doubles holding the box's x, y and z as
        // set.
        double* box = (double*)NativeOf(engine);
        Assert.Equal(new[] { 1.5, 2, -3 }, new[] { box[0], box[1], box[2] });
        engine.Clear();
        Assert.Equal(new[] { 0.0, 0, 0 }, new[] { box[0], box[1], box[2] });
        engine.Dispose();
        engine.Dispose();
        Assert.True(NativeOf(engine) == null);

        var generator = new ManagedRegistrationGuessGenerator();
        generator.SetDoRotationalHistogramming(true);
        // The generator's native object begins with a byte for the flag: 1 for true, 0 for false.
        Assert.Equal(1, *NativeOf(generator));
        generator.SetDoRotationalHistogramming(false);
        Assert.Equal(0, *NativeOf(generator));
        generator.Dispose();
        generator.Dispose();
        Assert.True(NativeOf(generator) == null);
        // Calling the setter after disposal is expected not to throw.
        generator.SetDoRotationalHistogramming(true);
    }

    [Fact]
    public unsafe void ClashCalculatorAndIterationData_ReadTheirNativeObjectsAndReleaseThemOnce()
    {
        var calculator = new ManagedElementPointClashCalculator();
        calculator.Calculate();
        Assert.Equal(0, calculator.GetNumberOfMeshPoints());
        calculator.Dispose();
        calculator.Dispose();
        Assert.True(NativeOf(calculator) == null);

        string file = Path.GetTempFileName();
        var data = new ManagedRegistrationIterationData(file);
        Assert.True(data.IsReadable());
        // While the data object is alive, opening the file for writing fails with IOException;
        // after Dispose it opens again.
        Assert.Throws<IOException>(() => File.OpenWrite(file));
        data.Dispose();
        data.Dispose();
        Assert.False(data.IsReadable());
        File.OpenWrite(file).Dispose();
        File.Delete(file);
        // A missing file still constructs, but IsReadable gives false.
        using (var missing = new ManagedRegistrationIterationData(file))
            Assert.False(missing.IsReadable());
    }
}
