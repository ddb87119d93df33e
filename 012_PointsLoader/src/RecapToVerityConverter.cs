using ValneZa.PointsLoaderJsonDefinitions.PointsLoader;
using ValneZa;
using ValneZa.Product;

using SelriLia;
using ManagedPointsLoader;
using System.Windows.Media.Media3D;

using ValneZa.PointsLoader;

using ValneZa.SharedCode;

namespace PointsLoader
{
    internal partial class RecapToVerityConverter
    {
        /// <summary>
        /// Constructor does no work; the conversion is started through the static Convert call in
        /// Main.
        /// </summary>
        public RecapToVerityConverter()
        {
        }
    }
}
