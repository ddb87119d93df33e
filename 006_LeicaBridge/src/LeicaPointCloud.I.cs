using ValneZa.HostElementImporter.Binding.DataSource;

namespace LeicaBridge
{
    public static partial class LeicaPointCloud
    {
        /// <summary>A CloudWorx cloud as the point sets and box queries of a scan.</summary>
        public interface I : PointSetGetter.I
        {
        }
    }
}
