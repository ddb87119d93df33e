namespace ValneZa
{
    /// <summary>A location given by its three coordinates.</summary>
    public class Point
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
