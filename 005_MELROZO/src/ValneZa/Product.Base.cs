using System;
using System.Collections.Generic;

namespace ValneZa
{
    public static partial class Product
    {
        /// <summary>
        /// What every product shares: its document (the Verity items and the host document they come
        /// from) and its version, that of the assembly the product is built in.
        /// </summary>
        public abstract class Base : I
        {
            private readonly MELROZODocument mDocument = new MELROZODocument();

            protected abstract bool vIsHostApplicationEnabled(ApplicationController.HostApplication iHostApplication, bool iShowMessages);

            protected abstract IDictionary<string, SelriLia.HostToolbarButtonViewModel.I> vGetHostViewModels();

            protected abstract string vGetApplicationName();

            public bool IsHostApplicationEnabled(ApplicationController.HostApplication iHostApplication, bool iShowMessages)
            {
                return vIsHostApplicationEnabled(iHostApplication, iShowMessages);
            }

            public IDictionary<string, SelriLia.HostToolbarButtonViewModel.I> GetHostViewModels()
            {
                return vGetHostViewModels();
            }

            /// <summary>The host document the items are taken from (the last one added).</summary>
            public void AddHostDocument(IHostDocument iHostDocument)
            {
                mDocument.SetHostDocument(iHostDocument);
            }

            public IC3DDocument GetActiveDocument()
            {
                return mDocument;
            }

            protected MELROZODocument GetDocument()
            {
                return mDocument;
            }

            /// <summary>
            /// Hands out the product (iGetSingleton's when ioProduct is null) with the running application
            /// controller bound to it; true when the controller was bound to no or another product and was
            /// made anew.
            /// </summary>
            protected static bool BindApplicationController(ref I ioProduct, Func<I> iGetSingleton, HostPluginQueries.IRO iHostPluginQueries)
            {
                if (ioProduct == null)
                {
                    ioProduct = iGetSingleton();
                }
                if (ApplicationController.SingletonInstance.GetProduct() == ioProduct)
                {
                    return false;
                }
                ApplicationController.CreateSingleton(ioProduct, iHostPluginQueries);
                return true;
            }

            public string GetApplicationName()
            {
                return vGetApplicationName();
            }

            public SoftwareVersionManager.IRO GetSoftwareVersionManager()
            {
                return SoftwareVersionManager.Create(GetVersion());
            }

            public string GetBuildIdString()
            {
                return GetVersion().ToString();
            }

            private Version GetVersion()
            {
                return GetType().Assembly.GetName().Version;
            }
        }
    }
}
