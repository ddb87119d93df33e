using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>Unit conversion and array access for the Media3D point and vector.</summary>
    public static partial class Point3DExtensions
    {
        /// <summary>The point, given in iFromUnits, in iToUnits (the product is not needed when the units are given).</summary>
        public static Point3D GetValueIn(this Point3D iPoint, Units iToUnits, Product.I iProduct, Units iFromUnits)
        {
            double factor = Units.GetConversionFactor(iFromUnits, iToUnits);
            return new Point3D(iPoint.X * factor, iPoint.Y * factor, iPoint.Z * factor);
        }

        public static double[] GetArrayOfValues(this Point3D iPoint)
        {
            return new[] { iPoint.X, iPoint.Y, iPoint.Z };
        }

        public static double[] GetArrayOfValues(this Vector3D iVector)
        {
            return new[] { iVector.X, iVector.Y, iVector.Z };
        }
    }
}
