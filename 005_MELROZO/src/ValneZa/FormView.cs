/*
 * Shows a document's elements in a two-column list of name and GUID, and rebuilds the list
 * whenever the document raises OnItemsChanged. SetDocument moves that subscription from the old
 * document to the new one and then refills the list. Closing the form sets no document, which
 * unsubscribes and empties the list.
 */
using System;
using System.Windows.Forms;

namespace ValneZa
{
    /// <summary>The Inspector console: the product's window, listing its Verity items.</summary>
    public class FormView : Form
    {
        private readonly ListView mItems = new ListView { Name = "Items", Dock = DockStyle.Fill, View = System.Windows.Forms.View.Details, FullRowSelect = true };
        private MELROZODocument mDocument;

        public FormView()
        {
            Text = "Verity Inspector";
            Size = new System.Drawing.Size(640, 400);
            mItems.Columns.Add("Item", 380);
            mItems.Columns.Add("GUID", 240);
            Controls.Add(mItems);
            // Dropping the document on close removes the handler, so the document stops calling
            // into a closed form.
            FormClosed += (sender, e) => SetDocument(null);
        }

        /// <summary>Lists the document's items, and again whenever items are added to it.</summary>
        public void SetDocument(MELROZODocument iDocument)
        {
            if (mDocument != null)
            {
                mDocument.OnItemsChanged -= DocumentItemsChanged;
            }
            mDocument = iDocument;
            if (mDocument != null)
            {
                mDocument.OnItemsChanged += DocumentItemsChanged;
            }
            FillItems();
        }

        private void DocumentItemsChanged(object sender, EventArgs e)
        {
            FillItems();
        }

        private void FillItems()
        {
            // BeginUpdate and EndUpdate hold off redrawing while the list is rebuilt from scratch.
            mItems.BeginUpdate();
            mItems.Items.Clear();
            if (mDocument != null)
            {
                foreach (IHostElement item in mDocument.GetItems())
                {
                    // When the item is a HostElement, reading ElementIdentifier can create a GUID
                    // and store it on an element that had none.
                    mItems.Items.Add(new ListViewItem(new[] { GetName(item), item.ElementIdentifier.ToString() }));
                }
            }
            mItems.EndUpdate();
        }

        /// <summary>
        /// Model elements show their display name and scan clouds their Name; any other element
        /// shows an empty name.
        /// </summary>
        private static string GetName(IHostElement iItem)
        {
            var modelElement = iItem as IHostModelElement;
            if (modelElement != null)
            {
                return modelElement.GetDisplayName();
            }
            var scan = iItem as IHostScanCloud;
            return scan == null ? string.Empty : scan.Name;
        }
    }
}
