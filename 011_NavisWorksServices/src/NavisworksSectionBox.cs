/*
 * Converts section boxes in both directions between WPF geometry and the section-box model. Going
 * out, a transform, center and size become a box given by center, Euler rotation and size. Coming
 * in, the deserialized two-corner box and Euler rotation stored in OrientedBox become an
 * OrientedBoundingBox centred on its local origin, which is then rotated and moved to the box
 * centre.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

using SelriLia;
using ValneZa;
using System.Linq;

namespace NavisWorksServices
{
    public class NavisworksSectionBox
    {
        public string Type { get; set; }
        public int Version { get; set; }
        public OrientedBox OrientedBox { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// All three arguments must have values, because .Value on an empty nullable throws
        /// InvalidOperationException. The rotation is stored as Euler angles taken from the
        /// transform, and the size stays as three extents.
        /// </summary>
        public static ISectionBox ConvertToNavisworksSectionBox(Matrix3D? iTransform, Point3D? iCenter, Vector3D? iSize)
        {
            ISectionBox navisworksSectionBoxToReturn = null;

            IPoint3D center = null; 

            center = SectionBoxPoint3D.Create((iCenter.Value).X, (iCenter.Value).Y, (iCenter.Value).Z);

            IPoint3D rotation = null;
            MELROZOEulerAngles.I eulerAngles = null;

            if(MELROZOMath.TryCalculateEulerAngles(iTransform.Value, out eulerAngles))
            {
                rotation = SectionBoxPoint3D.Create(eulerAngles.Alpha.Value, eulerAngles.Beta.Value, eulerAngles.Gamma.Value);
            }
            else
            {
                // When the angles cannot be computed, rotation stays null, so the check below
                // reports a failure and the method returns null.
                CONTRACTS.Fail("Failed to calculate the Euler angles.");
            }

            IPoint3D size = SectionBoxPoint3D.Create(iSize.Value.X, iSize.Value.Y, iSize.Value.Z);

            if (center == null ||
                rotation == null ||
                size == null
            )
            {
                CONTRACTS.Fail("Failed to sect center, rotation, or size.");
            }
            else
            {
                navisworksSectionBoxToReturn = SectionBox.Create(center, rotation, size);
                return navisworksSectionBoxToReturn;
            }

            return navisworksSectionBoxToReturn;
        }

        /* *\
         * 
         * Create an OrientedBoundingBox from the JSON result stored in the NavisworksSectionBox
         * 
        \* */
        internal OrientedBoundingBox ConvertToOrientedBoundingBox()
        {
            OrientedBoundingBox bb = null;
            if (this.OrientedBox != null)
            {
                List<List<double>> corners = this.OrientedBox.Box; 
                if (corners != null)
                {
                    // Box holds exactly two corner triples, the minimum first and the maximum
                    // last.
                    CONTRACTS.Assert(corners.Count == 2, "Box does not have 2 points");
                    var min = corners.First(); var max = corners.Last();
                    // The bounds are shifted so they sit around the origin. For example, min
                    // (0,0,0) and max (4,2,6) give center (2,1,3) and bounds from (-2,-1,-3) to
                    // (2,1,3).
                    var center = new Point3D((max[0] + min[0]) / 2, (max[1] + min[1]) / 2, (max[2] + min[2]) / 2);
                    var boundMin = new Point3D(min[0] - center.X, min[1] - center.Y, min[2] - center.Z);
                    var boundMax = new Point3D(max[0] - center.X, max[1] - center.Y, max[2] - center.Z);
                    var bounds = new BoundingBox(boundMin, boundMax);

                    //create rotation matrix
                    MELROZOEulerAngles.I eulerAngles;
                    if (MELROZOMath.TryCalculateRotationMatrixFromEulerAngles(this.OrientedBox.Rotation, out eulerAngles))
                    {
                        var rotationOnlyTransform = eulerAngles.Rotation;
                        if (rotationOnlyTransform.HasValue)
                        {
                            // Translate the rotation onto the center location
                            var translate = new TranslateTransform3D(center.X, center.Y, center.Z);
                            var translateTransform = translate.Value;

                            // Create the full transform
                            var transform = rotationOnlyTransform.Value * translateTransform;

                            // Create the object
                            bb = new OrientedBoundingBox(bounds, transform);
                        }
                        else
                        {
                            CONTRACTS.Fail("rotationOnlyTransform is null");
                        }
                    }
                    else
                    {
                        CONTRACTS.Fail("Failed to create a instance of MELROZOEulerAngles.I");
                    }
                    
                }
                else
                {
                    CONTRACTS.Fail("Box in OBB is null");
                }
            }
            else
            {
                CONTRACTS.Fail("NavisworksSectionBox OrientedBox is null");
            }
            
            // Null is returned whenever any input is missing or the rotation cannot be built, so
            // callers must check the result.
            return bb;
        }
    }

    public class OrientedBox
    {
        public string Type { get; set; }
        public int Version { get; set; }
        /// <summary>
        /// Two lists of at least three coordinates each, read as the minimum and maximum corners.
        /// </summary>
        public List<List<double>> Box { get; set; }
        /// <summary>
        /// Euler angles turned into a rotation matrix by
        /// MELROZOMath.TryCalculateRotationMatrixFromEulerAngles.
        /// </summary>
        public List<double> Rotation { get; set; }
    }
}
