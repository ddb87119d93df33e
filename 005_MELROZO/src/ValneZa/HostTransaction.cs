using System;

namespace ValneZa
{
    /// <summary>A transaction of the host document; disposing it ends it.</summary>
    public static partial class HostTransaction
    {
        public interface I : IDisposable
        {
            void Commit();
        }

        public abstract class Base : I
        {
            public void Commit()
            {
                vCommit();
            }

            public void Dispose()
            {
                if (!vIsDisposed())
                {
                    vDispose();
                }
            }

            protected abstract void vCommit();

            protected abstract void vDispose();

            protected abstract bool vIsDisposed();

            /// <summary>The host's transaction answers it; nothing in this build asks.</summary>
            protected abstract bool vIsActive();
        }
    }
}
