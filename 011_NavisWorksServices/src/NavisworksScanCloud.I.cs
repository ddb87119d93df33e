using ValneZa;

namespace NavisWorksServices
{
    static partial class NavisworksScanCloud
    {
        /// <summary>A scan cloud backed by a Navisworks model item.</summary>
        public interface I : IHostScanCloud, NavisworksElement.I
        {
        }
    }
}
