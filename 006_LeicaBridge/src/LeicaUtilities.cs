/*
 * Copies a CloudWorx point's X, Y and Z into a WPF Point3D, with no unit or frame change.
 */
using System.Windows.Media.Media3D;

namespace LeicaBridge
{
    public static class LeicaUtilities
    {
        public static Point3D ConvertCwDouble3DToPoint3D(LeicaGeosystems.CloudWorx.Interface.CwDouble3D iLeicaPoint)
        {
            return new Point3D(iLeicaPoint.X, iLeicaPoint.Y, iLeicaPoint.Z);
        }
    }
}
