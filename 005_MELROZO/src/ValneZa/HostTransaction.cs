using System;

namespace ValneZa
{
    /// <summary>A transaction of the host document; disposing it ends it.</summary>
    public static partial class HostTransaction
    {
        public interface I : IDisposable
        {
            void Commit();

            /// <summary>False once committed or disposed.</summary>
            bool IsActive();

            bool IsDisposed();
        }

        public abstract class Base : I
        {
            public void Commit()
            {
                vCommit();
            }

            public bool IsActive()
            {
                return vIsActive();
            }

            public bool IsDisposed()
            {
                return vIsDisposed();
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

            protected abstract bool vIsActive();
        }
    }
}
