using System.Windows.Media.Media3D;

/// <summary>
/// Class to convert a .Net Media matrix into one that is similar to a "Ton" style transform
/// where row[0] of the translation is really col[3] of the transform matrix 
/// (or equivalent -- as we convert the matrices back and forth several times)
/// there can be a screwed up transpose.
/// </summary>
class ManagedTransformConverter
{
	/// <summary>
	/// iMatrixArray gets the 3x3 part of iMatrix transposed to column vectors (row r holds M1r, M2r,
	/// M3r), iTranslation[0..2] gets OffsetX, OffsetY, OffsetZ: R p + t is then p * iMatrix.
	/// </summary>
	internal static unsafe void Convert(Matrix3D iMatrix, NativeMatrixArray* iMatrixArray, double* iTranslation)
	{
		double[] aValues = { iMatrix.M11, iMatrix.M21, iMatrix.M31, iMatrix.M12, iMatrix.M22, iMatrix.M32, iMatrix.M13, iMatrix.M23, iMatrix.M33 };
		for(int i = 0; i < 9; i++)
		{
			iMatrixArray->mValues[i] = aValues[i];
		}
		iTranslation[0] = iMatrix.OffsetX;
		iTranslation[1] = iMatrix.OffsetY;
		iTranslation[2] = iMatrix.OffsetZ;
	}
}
