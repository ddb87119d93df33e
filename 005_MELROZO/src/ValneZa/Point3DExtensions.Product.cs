using System.Windows.Media.Media3D;
using SelriLia;

namespace ValneZa
{
    public static partial class Point3DExtensions
    {
        /// <summary>The point, given in the model units of the product's active document (meters without one), in iToUnits.</summary>
        public static Point3D GetValueIn(this Point3D iPoint, Units iToUnits, Product.I iProduct)
        {
            return iPoint.GetValueIn(iToUnits, iProduct, GetModelUnits(iProduct));
        }

        /// <summary>The model units of the product's active document; meters when there is none.</summary>
        internal static Units GetModelUnits(Product.I iProduct)
        {
            IC3DDocument document = iProduct?.GetActiveDocument();
            if (document == null)
            {
                CONTRACTS.Fail("No active document: meters are taken as the model units.");
                return Units.Meters();
            }
            return document.GetModelUnits();
        }
    }
}
