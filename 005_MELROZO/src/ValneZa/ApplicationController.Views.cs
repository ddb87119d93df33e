namespace ValneZa
{
    public partial class ApplicationController
    {
        private Product.I mProduct;
        private FormView mView;

        /// <summary>
        /// Makes the running controller, bound to the product; the product starts with the host's
        /// current document, which the host plug-in's queries give.
        /// </summary>
        public static ApplicationController CreateSingleton(Product.I iProduct, HostPluginQueries.IRO iHostPluginQueries)
        {
            sSingletonInstance = new ApplicationController { mProduct = iProduct };
            iProduct.AddHostDocument(iHostPluginQueries.GetHostDocument());
            return sSingletonInstance;
        }

        /// <summary>The product this controller is bound to; null for one made by SingletonInstance alone.</summary>
        public Product.I GetProduct()
        {
            return mProduct;
        }

        /// <summary>
        /// Makes iView the product's window (the Inspector console), listing the product's items. There
        /// is one window: a view added while it is open is dropped.
        /// </summary>
        public void AddView(FormView iView)
        {
            if (mView != null && !mView.IsDisposed)
            {
                iView.Dispose();
                return;
            }
            mView = iView;
            mView.SetDocument(mProduct == null ? null : mProduct.GetActiveDocument() as MELROZODocument);
        }

        /// <summary>Shows the product's window in front (once a view was added).</summary>
        public void ShowView()
        {
            if (mView != null && !mView.IsDisposed)
            {
                mView.Show();
                mView.Activate();
            }
        }

        /// <summary>Shows the message under the product's name.</summary>
        public void DisplayMessage(string iMessage)
        {
            MELROZOFormsPopupDialogs.ShowDialog(iMessage, mProduct);
        }
    }
}
