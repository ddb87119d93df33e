using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>The transform a registration places an element by (the default is identity).</summary>
    public struct RegistrationTransform
    {
        private readonly Matrix3D mMatrix;

        public RegistrationTransform(Matrix3D iMatrix)
        {
            mMatrix = iMatrix;
        }

        public bool IsIdentity => mMatrix.IsIdentity;

        public Matrix3D CalculateMatrixTransform()
        {
            return mMatrix;
        }

        /// <summary>A transformed copy of the points.</summary>
        public IList<Point3D> Transform(IList<Point3D> iPoints)
        {
            Matrix3D matrix = mMatrix;
            return iPoints.Select(p => matrix.Transform(p)).ToList();
        }
    }
}
