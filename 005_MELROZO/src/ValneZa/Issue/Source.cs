/*
 * Holds what an issue is made from as a read-only object. Create passes every value straight to
 * Concrete, which stores them and joins the description lines only when GetDescription is called.
 * Because the join happens on each call, one source can give its description with different
 * separators.
 */
using System.Collections.Generic;

namespace ValneZa.Issue
{
    /// <summary>What an issue is made from: its title, the lines of its description, the host document it is about and the product.</summary>
    public static class Source
    {
        public interface IRO
        {
            string Title { get; }

            string HostDocumentFileName { get; }

            string HostDocumentFileUUID { get; }

            /// <summary>The description lines joined by iSeparator.</summary>
            string GetDescription(string iSeparator);

            Product.I GetProduct();
        }

        public static IRO Create(string iTitle, IList<string> iDescriptionLines, string iHostDocumentFileName, string iHostDocumentFileUUID, Product.I iProduct)
        {
            return new Concrete(iTitle, iDescriptionLines, iHostDocumentFileName, iHostDocumentFileUUID, iProduct);
        }

        private class Concrete : IRO
        {
            private readonly IList<string> mDescriptionLines;
            private readonly Product.I mProduct;

            public Concrete(string iTitle, IList<string> iDescriptionLines, string iHostDocumentFileName, string iHostDocumentFileUUID, Product.I iProduct)
            {
                Title = iTitle;
                // A null list becomes an empty one, so the description is then an empty string and
                // string.Join gets no null. Any other list is kept as a reference, not copied, so
                // later changes to it show in the description.
                mDescriptionLines = iDescriptionLines ?? new List<string>();
                HostDocumentFileName = iHostDocumentFileName;
                HostDocumentFileUUID = iHostDocumentFileUUID;
                mProduct = iProduct;
            }

            public string Title { get; }

            public string HostDocumentFileName { get; }

            public string HostDocumentFileUUID { get; }

            /// <summary>
            /// For example, the lines "Wall clash" and "Level 2" with the separator "&lt;br/&gt;"
            /// give "Wall clash&lt;br/&gt;Level 2", and a single line comes back unchanged.
            /// </summary>
            public string GetDescription(string iSeparator)
            {
                return string.Join(iSeparator, mDescriptionLines);
            }

            public Product.I GetProduct()
            {
                return mProduct;
            }
        }
    }
}
