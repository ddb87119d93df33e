/*
 * Wraps one host transaction behind the product's transaction interface; Commit and Dispose each
 * pass straight through to that host transaction, so commit and end behave exactly as the host's
 * do.
 */
using System;

namespace ValneZa
{
    /// <summary>The product's transaction: one host transaction, ended when disposed.</summary>
    public static partial class MELROZOTransaction
    {
        public interface I : IDisposable
        {
            void Commit();
        }

        public static I Create(HostTransaction.I iHostTransaction)
        {
            return new Concrete(iHostTransaction);
        }

        private class Concrete : I
        {
            private readonly HostTransaction.I mHostTransaction;

            public Concrete(HostTransaction.I iHostTransaction)
            {
                mHostTransaction = iHostTransaction;
            }

            public void Commit()
            {
                mHostTransaction.Commit();
            }

            /// <summary>
            /// Disposing ends the host transaction whether or not Commit ran, so the host decides
            /// what happens to uncommitted work.
            /// </summary>
            public void Dispose()
            {
                mHostTransaction.Dispose();
            }
        }
    }
}
