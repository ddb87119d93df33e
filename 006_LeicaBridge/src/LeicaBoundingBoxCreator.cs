/*
 * Converts a CloudWorx box into a ValneZa BoundingBox by copying its min and max corners through
 * LeicaUtilities, with no transform or unit change.
 */
using ValneZa;
using System.Windows.Media.Media3D;

namespace LeicaBridge
{
    internal static class LeicaBoundingBoxCreator
    {
        ///////////////////////////////////////////////////////////////////////////////
        internal static BoundingBox Create(LeicaGeosystems.CloudWorx.Interface.CwBox3D iBoundingBox)
        {
            Point3D minPt = LeicaUtilities.ConvertCwDouble3DToPoint3D(iBoundingBox.Min);
            Point3D maxPt = LeicaUtilities.ConvertCwDouble3DToPoint3D(iBoundingBox.Max);

            return new BoundingBox(minPt, maxPt);
        }
    }
}
