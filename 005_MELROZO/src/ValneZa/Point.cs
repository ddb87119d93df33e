namespace ValneZa
{
    /// <summary>A location given by its three coordinates (also the three numbers of a section box).</summary>
    public class Point : IPoint3D
    {
        public Point(double iX, double iY, double iZ)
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
