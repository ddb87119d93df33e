/*
 * Converts an oriented bounding box into a section box for the issue tracking system. Center and
 * size are expressed in the requested unit, and the orientation as Euler angles of the box frame's
 * transform to global coordinates.
 */
using SelriLia;
using ValneZa;
using ValneZa.Issue.Attachment;
using ValneZa.Issue.TrackingSystem;
using System.IO;
using System.Windows;

namespace FieldBridge
{
    public static class IssueTrackingSystemSectionBox
    {
        /// <summary>
        /// Builds a section box in iStandardUnit from the box center, its Euler angles and its
        /// dimensions. Returns null if the angles cannot be found.
        /// </summary>
        public static ISectionBox Create(Product.I iProduct, ValneZa.OrientedBoundingBox iBox, Units iStandardUnit)
        {
            IPoint3D theCenter = null;
            IPoint3D theRotation = null;
            IPoint3D theSize = null;
            ISectionBox theFinalSectionBox = null;

            theCenter = SectionBoxPoint3D.Create(iBox.GetCenter().GetValueIn(iStandardUnit, iProduct));

            // A box without a local frame is treated as aligned with the global frame.
            Frame localFrame = iBox.IsLocalFrameInGlobalCoordinatesNull() ? Frame.Global : iBox.LocalFrameInGlobalCoords;
            System.Windows.Media.Media3D.Matrix3D frameToGlobalTransformMatrix = localFrame.CalculateFrameToGlobalTransformMatrix();
            MELROZOEulerAngles.I anEulerAngles = null;
            if(MELROZOMath.TryCalculateEulerAngles(frameToGlobalTransformMatrix,out anEulerAngles))
            {
                theRotation = SectionBoxPoint3D.Create(anEulerAngles.Alpha.Value, anEulerAngles.Beta.Value, anEulerAngles.Gamma.Value);
            }
            else
            {
                CONTRACTS.Fail("Failed to calculate the Euler angles.");
            }
            double[] dimensions = iBox.GetDimensions();
            // The three dimensions are converted as a point, so each axis gets the same unit
            // conversion as the center.
            theSize = SectionBoxPoint3D.Create(new System.Windows.Media.Media3D.Point3D(dimensions[0], dimensions[1], dimensions[2]).GetValueIn(iStandardUnit, iProduct));

            // theRotation stays null when the angles failed, so that case also ends here with a
            // second failure report and a null result.
            if (theCenter == null || theRotation == null || theSize == null)
            {
                CONTRACTS.Fail("Failed to sect center, rotation, or size.");
            }
            else
            {
                theFinalSectionBox = SectionBox.Create(theCenter, theRotation, theSize);
            }

            return theFinalSectionBox;
        }
    }
}
