using System.Windows.Media.Media3D;
using ValneZa;
using ManagedPointsLoader;

namespace PointsLoader
{
    public static class Filter
    {
        public static class AxisAlignedBoundingBox
        {
      

            /// <summary>
            /// iUnits is not used, so the box bounds are applied exactly as given, in whatever
            /// space the filter uses.
            /// </summary>
            public static ManagedFilterBase Create(
                Point3D iMin,
                Point3D iMax,
                Matrix3D iTransform,
                Units iUnits)
            {
                return new ManagedFilterAxisAlignedBoundingBox(iMin, iMax, iTransform);

                // the above does not have the correct units. Otherwise the transform should
                // be created icorporating them,  as all teh filters act in verity's "true"
                // coordinate system (to enable boxes that are stil aligned with the took)
            }
        }

    }
}
