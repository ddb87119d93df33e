using ValneZa;

namespace NavisWorksServices
{
    public partial class NavisworksElement
    {
        /// <summary>A host element backed by a Navisworks model item.</summary>
        public interface IRO : IHostElement
        {
        }
    }
}
