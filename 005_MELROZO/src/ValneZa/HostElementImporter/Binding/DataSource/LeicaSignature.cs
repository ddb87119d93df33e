using System.Windows.Media.Media3D;

namespace ValneZa.HostElementImporter.Binding.DataSource.LeicaSignature
{
    /// <summary>A data source of Leica (CloudWorx) scans: makes the point-set getter of a scan.</summary>
    public interface I
    {
        PointSetGetter.I CreatePointSetGetter(string iIDString, Matrix3D iPointTransform, Units iUnits);
    }

    public abstract class Base : I
    {
        public PointSetGetter.I CreatePointSetGetter(string iIDString, Matrix3D iPointTransform, Units iUnits)
        {
            return vCreatePointSetGetter(iIDString, iPointTransform, iUnits);
        }

        protected abstract PointSetGetter.I vCreatePointSetGetter(string iIDString, Matrix3D iPointTransform, Units iUnits);
    }
}
