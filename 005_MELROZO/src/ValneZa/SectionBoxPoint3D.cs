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
            return new Concrete(iPoint.X, iPoint.Y, iPoint.Z);
        }

        public static IPoint3D Create(double iX, double iY, double iZ)
        {
            return new Concrete(iX, iY, iZ);
        }

        private class Concrete : IPoint3D
        {
            public Concrete(double iX, double iY, double iZ)
            {
                X = iX;
                Y = iY;
                Z = iZ;
            }

            public double X { get; }
            public double Y { get; }
            public double Z { get; }
        }
    }
}
