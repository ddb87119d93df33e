using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>Three numbers of a section box: its center, rotation (Euler angles) or size.</summary>
    public interface IPoint3D
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
    }

    public static class SectionBoxPoint3D
    {
        public static IPoint3D Create(Point3D iPoint)
        {
            return new Point(iPoint.X, iPoint.Y, iPoint.Z);
        }

        public static IPoint3D Create(double iX, double iY, double iZ)
        {
            return new Point(iX, iY, iZ);
        }
    }
}
