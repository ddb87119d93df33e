namespace ManagedPCL
{
    /// <summary>Handed to the native registration: is the transform (rotation, translation[3]) in tolerance, so that a sweep of ICP is done.</summary>
    public unsafe delegate bool FunctionForDeterminingIfWeDoASweepOfICP(NativeMatrixArray* iRotation, double* iTranslation);

    /// <summary>Handed to the native registration: fits planes to the springs and writes the resulting transform (rotation, translation[3]).</summary>
    public unsafe delegate void PlanarRegressionFunction(SpringCollectionWrapper* iSprings, NativeMatrixArray* oRotation, double* oTranslation);

    /// <summary>Handed to the native point reader: the colour (ARGB) of a distance.</summary>
    public delegate int ConvertFromLengthToColorAction(double iLength);
}
