using System.Globalization;

namespace ValneZa
{
    /// <summary>
    /// The host's clipping planes JSON for a section box:
    /// {"Type":"ClipPlaneSet","Version":1,"OrientedBox":{"Type":"OrientedBox3D","Version":1,
    /// "Box":[[min x,y,z],[max x,y,z]],"Rotation":[alpha,beta,gamma]},"Enabled":true|false}.
    /// Box is the unrotated box around the center (center ∓ size/2); Rotation turns it about its
    /// center (Euler angles in radians, as MELROZOEulerAngles).
    /// </summary>
    public static class SectionBoxCalculator
    {
        public static string CreateClippingPlanesString(ISectionBox iSectionBox, bool iEnable)
        {
            if (iSectionBox == null)
            {
                return "{\"Type\":\"ClipPlaneSet\",\"Version\":1,\"Enabled\":" + (iEnable ? "true" : "false") + "}";
            }
            IPoint3D c = iSectionBox.Center, r = iSectionBox.Rotation, s = iSectionBox.Size;
            return "{\"Type\":\"ClipPlaneSet\",\"Version\":1,\"OrientedBox\":{\"Type\":\"OrientedBox3D\",\"Version\":1,\"Box\":["
                + Triple(c.X - s.X / 2, c.Y - s.Y / 2, c.Z - s.Z / 2) + "," + Triple(c.X + s.X / 2, c.Y + s.Y / 2, c.Z + s.Z / 2)
                + "],\"Rotation\":" + Triple(r.X, r.Y, r.Z) + "},\"Enabled\":" + (iEnable ? "true" : "false") + "}";
        }

        private static string Triple(double iX, double iY, double iZ)
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0:R},{1:R},{2:R}]", iX, iY, iZ);
        }
    }
}
