/*
 * Adapts a Navisworks document transaction to the host transaction base class: Create opens the
 * transaction at once, and the overrides map commit, dispose and state queries onto it.
 */
using Autodesk.Navisworks.Api;
using ValneZa;

namespace NavisWorksServices
{
    public static partial class NavisworksTransaction
    {
        public static I Create(Document doc, string displayName)
        {
           return new Concrete(doc.BeginTransaction(displayName));
        }

        class Concrete : HostTransaction.Base, I
        {
            private Transaction mTransaction;
            public Concrete(Transaction transaction)
            {
                this.mTransaction = transaction;
            }
            protected override void vCommit()
            {
                mTransaction.Commit();
            }

            protected override void vDispose()
            {
                // Dropping the reference after Dispose makes vIsDisposed report true from then on
                // without touching the released transaction.
                mTransaction.Dispose(); mTransaction = null;
            }

            protected override bool vIsDisposed()
            {
                if (mTransaction == null)
                {
                    return true;
                }
                return this.mTransaction.IsDisposed;
            }

            /// <summary>
            /// Active means still open: neither disposed nor committed.
            /// </summary>
            protected override bool vIsActive()
            {
                if (this.vIsDisposed())
                {
                    return false;
                }
                return !this.mTransaction.IsCommitted;
            }
        }
    }
}
