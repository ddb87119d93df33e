using System;
using System.Collections.Generic;
using System.Linq;

namespace ValneZa
{
    /// <summary>
    /// The product's document: the Verity items (host elements brought in from the host document)
    /// and the host document they come from, whose units are the model units.
    /// </summary>
    public partial class MELROZODocument : IC3DDocument
    {
        private readonly List<IHostElement> mItems = new List<IHostElement>();
        private IHostDocument mHostDocument;

        /// <summary>Raised after items were added.</summary>
        public event EventHandler OnItemsChanged;

        public IHostDocument GetHostDocument()
        {
            return mHostDocument;
        }

        public void SetHostDocument(IHostDocument iHostDocument)
        {
            mHostDocument = iHostDocument;
        }

        public IList<IHostElement> GetItems()
        {
            return mItems.AsReadOnly();
        }

        /// <summary>Adds the elements that are not items yet (by their GUID).</summary>
        public void AddItems(IEnumerable<IHostElement> iElements)
        {
            var known = new HashSet<Guid>(mItems.Select(item => item.ElementIdentifier));
            int count = mItems.Count;
            mItems.AddRange(iElements.Where(element => known.Add(element.ElementIdentifier)));
            if (mItems.Count != count && OnItemsChanged != null)
            {
                OnItemsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>The host document's units; the display units while there is none.</summary>
        public Units GetModelUnits()
        {
            Units? units = mHostDocument == null ? null : mHostDocument.GetUnits();
            return units ?? AppDisplayUnits;
        }
    }
}
