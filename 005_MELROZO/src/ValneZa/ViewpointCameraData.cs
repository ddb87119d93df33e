using System;
using System.Windows.Media.Media3D;
using SelriLia;

namespace ValneZa
{
    /// <summary>
    /// The camera of a view as a tracking system's viewpoint takes it: lengths and positions in a
    /// target unit (the view gives them in the model units of the product's active document),
    /// directions of unit length, angles in radians.
    /// </summary>
    public static class ViewpointCameraData
    {
        public interface IRO
        {
            Point3D GetCameraPosition();
            Vector3D GetLookDirection();
            Vector3D GetUpDirection();

            /// <summary>The full (not half) field of view angle, in radians.</summary>
            double GetFullAngleFieldOfView();

            /// <summary>The distance from the camera to the focal point.</summary>
            double GetFocalLength();

            /// <summary>The height of the view at the focal point (what an orthogonal camera shows).</summary>
            double GetViewToWorldScale();

            /// <summary>The view's rectangle at the focal point.</summary>
            View3DInfo.FocalPointWindowRectangle GetFocalWindow();
        }

        /// <summary>A viewpoint whose field of view spans the diagonal of the focal window.</summary>
        public static IRO CreateGenericViewPoint(View3DInfo.I iCameraInfo, Units iTargetUnit, Product.I iProduct)
        {
            return new Concrete(iCameraInfo, iTargetUnit, iProduct);
        }

        public abstract class GenericViewPoint : IRO
        {
            private readonly View3DInfo.I mCameraInfo;
            private readonly Units mTargetUnit;
            private readonly Product.I mProduct;
            private readonly double mModelToTarget;

            protected GenericViewPoint(View3DInfo.I iCameraInfo, Units iTargetUnit, Product.I iProduct)
            {
                mCameraInfo = iCameraInfo;
                mTargetUnit = iTargetUnit;
                mProduct = iProduct;
                mModelToTarget = Units.GetConversionFactor(Point3DExtensions.GetModelUnits(iProduct), iTargetUnit);
            }

            protected abstract double vGetFullAngleFieldOfView();

            protected View3DInfo.I GetCameraInfo()
            {
                return mCameraInfo;
            }

            /// <summary>The focal window as the view gives it, in model units.</summary>
            protected View3DInfo.FocalPointWindowRectangle GetFocalWindowInModelUnit()
            {
                return mCameraInfo.GetSizeOfViewAtFocalDistance();
            }

            public View3DInfo.FocalPointWindowRectangle GetFocalWindow()
            {
                View3DInfo.FocalPointWindowRectangle window = GetFocalWindowInModelUnit();
                return new View3DInfo.FocalPointWindowRectangle { Height = window.Height * mModelToTarget, Width = window.Width * mModelToTarget };
            }

            public Point3D GetCameraPosition()
            {
                return mCameraInfo.GetPosition().GetValueIn(mTargetUnit, mProduct);
            }

            public Vector3D GetLookDirection()
            {
                Vector3D look = mCameraInfo.GetLookDirection();
                look.Normalize();
                return look;
            }

            public Vector3D GetUpDirection()
            {
                Vector3D up = mCameraInfo.GetUpDirection();
                up.Normalize();
                return up;
            }

            public double GetFullAngleFieldOfView()
            {
                return vGetFullAngleFieldOfView();
            }

            public double GetFocalLength()
            {
                return mCameraInfo.GetFocalLength() * mModelToTarget;
            }

            public double GetViewToWorldScale()
            {
                return GetFocalWindow().Height.Value;
            }
        }

        private class Concrete : GenericViewPoint
        {
            public Concrete(View3DInfo.I iCameraInfo, Units iTargetUnit, Product.I iProduct)
                : base(iCameraInfo, iTargetUnit, iProduct)
            {
            }

            protected override double vGetFullAngleFieldOfView()
            {
                View3DInfo.FocalPointWindowRectangle window = GetFocalWindowInModelUnit();
                double halfDiagonal = Math.Sqrt(window.Height.Value * window.Height.Value + window.Width.Value * window.Width.Value) / 2;
                return 2 * Math.Atan2(halfDiagonal, GetCameraInfo().GetFocalLength());
            }
        }
    }
}
