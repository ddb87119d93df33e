using System;

namespace ValneZa
{
    /// <summary>The product's document: what it tells about changes of the host document, and its display units.</summary>
    public partial class MELROZODocument
    {
        /// <summary>The units lengths are shown in.</summary>
        public static Units AppDisplayUnits
        {
            get { return Units.Meters(); }
        }

        /// <summary>The host document's models changed; the host file name is given.</summary>
        public class HostDocumentChangedArgs : EventArgs
        {
            public HostDocumentChangedArgs(string iFileName)
            {
                FileName = iFileName;
            }

            public string FileName { get; }
        }

        /// <summary>The host document's file name changed; DidDocumentChange is false when only the name did (a save as).</summary>
        public class FileNameChangedArgs : EventArgs
        {
            public FileNameChangedArgs(bool iDidDocumentChange)
            {
                DidDocumentChange = iDidDocumentChange;
            }

            public bool DidDocumentChange { get; }
        }
    }
}
