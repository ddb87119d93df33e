using System.Windows.Media.Media3D;

namespace ValneZa
{
    public static partial class MELROZOMath
    {
        /// <summary>
        /// The eight corners of the box, in the coordinates of the frame that iFrameToGlobal places in the
        /// host (its inverse applied to each); ordered by local X, then Y, then Z, lower side first.
        /// </summary>
        public static Point3D[] GetCornersOfBoxInFrame(OrientedBoundingBox iBox, Matrix3D iFrameToGlobal)
        {
            Frame frame = iBox.LocalFrameInGlobalCoords;
            double[] size = iBox.GetDimensions();
            Point3D center = iBox.GetCenter();
            Matrix3D globalToFrame = iFrameToGlobal;
            globalToFrame.Invert();
            var corners = new Point3D[8];
            int index = 0;
            foreach (int x in new[] { -1, 1 })
                foreach (int y in new[] { -1, 1 })
                    foreach (int z in new[] { -1, 1 })
                    {
                        Point3D corner = center + frame.XAxis * (x * size[0] / 2) + frame.YAxis * (y * size[1] / 2) + frame.ZAxis * (z * size[2] / 2);
                        corners[index++] = globalToFrame.Transform(corner);
                    }
            return corners;
        }
    }
}
