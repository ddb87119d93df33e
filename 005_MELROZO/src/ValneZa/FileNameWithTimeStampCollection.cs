using System.Collections;
using System.Collections.Generic;

namespace ValneZa
{
    /// <summary>Files with their time stamps (a document's models).</summary>
    public static partial class FileNameWithTimeStampCollection
    {
        public interface IReadOnly : IEnumerable<FileNameWithTimeStamp.IReadOnly>
        {
        }

        public interface I : IReadOnly
        {
            void Add(FileNameWithTimeStamp.I iFileNameWithTimeStamp);
        }

        public static I Create()
        {
            return new Concrete();
        }

        private class Concrete : I
        {
            private readonly List<FileNameWithTimeStamp.IReadOnly> mItems = new List<FileNameWithTimeStamp.IReadOnly>();

            public void Add(FileNameWithTimeStamp.I iFileNameWithTimeStamp)
            {
                // Nothing is checked, so duplicates and nulls are stored as given.
                mItems.Add(iFileNameWithTimeStamp);
            }

            public IEnumerator<FileNameWithTimeStamp.IReadOnly> GetEnumerator()
            {
                return mItems.GetEnumerator();
            }

            /// <summary>
            /// The non-generic enumerator forwards to the generic one, so both walk the same list.
            /// </summary>
            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
