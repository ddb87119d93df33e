/*
 * Supplies the host-document query for Navisworks: Create stores a product-getter delegate, and
 * each vGetHostDocument call wraps the application's active document and a freshly fetched product
 * in a new NavisworksDocument.
 */
using System;
using Autodesk.Navisworks.Api;
using SelriLia;
using ValneZa;
using ValneZa.HostPluginQueries;
using Application = Autodesk.Navisworks.Api.Application;

namespace NavisWorksServices.SharedCode
{
    public static partial class HostPluginQueriesNavisworks
    {
        public static I Create(Func<ValneZa.Product.I> iGetProductMethod)
        {
            return new Concrete(iGetProductMethod);
        }

        class Concrete : Base, I
        {
            public Concrete(Func<ValneZa.Product.I> iGetProductMethod)
            {
                mGetProductMethod = iGetProductMethod;
            }

            protected override IHostDocument vGetHostDocument()
            {
                Document activeDocument = Application.ActiveDocument;
                Product.I prod = null;
                // A null delegate is reported through CONTRACTS.Fail and, if that returns, the
                // document is built with a null product.
                if (mGetProductMethod != null)
                {
                    prod = mGetProductMethod();
                }
                else
                {
                    CONTRACTS.Fail("method is null");
                }
                return new NavisworksDocument(activeDocument, prod);
            }

            readonly Func<Product.I> mGetProductMethod;
            
        }
    }
}
