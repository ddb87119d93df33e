using System;
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;

namespace ManagedPointsLoader
{
    public abstract class ManagedFilterBase : IDisposable
    {
        //############Public area
        #region Public region 
        public ManagedFilterBase()
        {
        }

        /// <summary>
        /// Each filter supplies its own native pointer; the base class stores none.
        /// </summary>
        protected abstract unsafe NativeFilterBase* vGetNative();

        public unsafe NativeFilterBase* GetNative()
        {
            return vGetNative();
        }
        #endregion

        //############ private area

        private void ReleaseOnDispose()
        {
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }

        /// <summary>
        /// Disposes first, then suppresses finalization so the finalizer does not repeat the
        /// cleanup.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
