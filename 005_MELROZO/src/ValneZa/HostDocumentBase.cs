using System;
using System.IO;

namespace ValneZa
{
    /// <summary>
    /// What every host document shares: the product, the element lookup (read from the file beside
    /// the saved host document on first use, written there when the host saves) and disposal.
    /// </summary>
    public abstract class HostDocumentBase
    {
        /// <summary>The element lookup's file is the host document's file name with this extension.</summary>
        public const string ElementLookupFileExtension = ".c3dHostLookup";

        private readonly Product.I mProduct;
        private HostElementLookup.I mHostElementLookup;
        private Action<Guid> mNotifyPreviouslyUnseenElementFound;
        private bool mDisposed;

        protected HostDocumentBase(Product.I iProduct)
        {
            mProduct = iProduct;
        }

        public event EventHandler OnFileSaved;

        public Product.I GetProduct()
        {
            return mProduct;
        }

        public bool GetDisposedValue()
        {
            return mDisposed;
        }

        /// <summary>Writes the element lookup beside the saved document, then raises OnFileSaved.</summary>
        protected void DocumentSaved()
        {
            WriteElementLookupToDisk();
            if (OnFileSaved != null)
            {
                OnFileSaved(this, EventArgs.Empty);
            }
        }

        protected HostElementLookup.I GetAllPreviouslyDefinedModelElements()
        {
            if (mHostElementLookup == null)
            {
                mHostElementLookup = vGetHostElementLookup();
                string fileName = GetElementLookupFileName();
                if (fileName != null && File.Exists(fileName))
                {
                    using (SelriLia.MELROZOStream.Input.IRO reader = MELROZOStream.Input.CreateBinary(fileName))
                    {
                        if (reader.IsFileOpen())
                        {
                            mHostElementLookup.UnStream(reader);
                        }
                    }
                }
            }
            return mHostElementLookup;
        }

        protected void SetNotifyPreviouslyUnseenElementFoundMethod(Action<Guid> iNotifyMethod)
        {
            mNotifyPreviouslyUnseenElementFound = iNotifyMethod;
        }

        /// <summary>Writes the lookup, when it was used, beside the saved host document (not before the document is saved).</summary>
        public void WriteElementLookupToDisk()
        {
            string fileName = GetElementLookupFileName();
            if (mHostElementLookup != null && fileName != null)
            {
                using (SelriLia.MELROZOStream.Output.IRO writer = MELROZOStream.Output.CreateBinary(fileName))
                {
                    mHostElementLookup.StreamTo(writer);
                }
            }
        }

        /// <summary>An element's GUID was read for the first time: the lookup records the element.</summary>
        protected void NotifyFirstTimeElementSeenThisSession(Guid iGuid, IHostElement iElement, HostElement.GeometryType iType, bool iNewGuidWasGenerated)
        {
            HostElementLookup.I lookup = GetAllPreviouslyDefinedModelElements();
            bool wasKnown = lookup.Contains(iGuid);
            lookup.AddElementWithID(iGuid, iElement, iType);
            if (!wasKnown && mNotifyPreviouslyUnseenElementFound != null)
            {
                mNotifyPreviouslyUnseenElementFound(iGuid);
            }
        }

        public void Dispose()
        {
            if (!mDisposed)
            {
                vDisposeInternalState();
                mDisposed = true;
            }
        }

        private string GetElementLookupFileName()
        {
            IHostDocument document = this as IHostDocument;
            if (document == null || !document.IsDefined())
            {
                return null;
            }
            return Path.ChangeExtension(document.GetFileName(), ElementLookupFileExtension);
        }

        protected abstract HostElementLookup.I vGetHostElementLookup();

        protected abstract void vDisposeInternalState();
    }
}
