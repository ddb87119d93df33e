using System.Windows.Media.Media3D;

namespace ValneZa.HostElementImporter.Binding.DataSource.RecapSignature
{
    /// <summary>A data source of ReCap scans (.rcs/.rcp): makes the point-set getter of a scan file.</summary>
    public interface I
    {
        PointSetGetter.I CreatePointSetGetter(string iFileName, Units iUnits, Matrix3D iPointTransform);
    }

    public abstract class Base : I
    {
        public PointSetGetter.I CreatePointSetGetter(string iFileName, Units iUnits, Matrix3D iPointTransform)
        {
            return vCreatePointSetGetter(iFileName, iUnits, iPointTransform);
        }

        protected abstract PointSetGetter.I vCreatePointSetGetter(string iFileName, Units iUnits, Matrix3D iPointTransform);
    }
}
