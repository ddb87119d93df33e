/*
 * Base holds the host's binder list, builds the binder factory on first request, and passes the
 * names of host objects that could not be bound to an optional handler. Subclasses fill the list
 * through AddBinder and AddBinders and supply the factory through vCreateFactory.
 */
using System.Collections.Generic;

namespace ValneZa.HostElementImporter
{
    /// <summary>The host side's binders (tried in the order added) and its binder factory.</summary>
    public static partial class ModelManager
    {
        public interface IRO
        {
            IList<Binding.HostApp.I> GetBinders();
        }

        public interface I : IRO
        {
            /// <summary>Told the name of each host object no binder could turn into an element.</summary>
            void SetInvalidHostElementHandler(InvalidHostElementHandler.I iHandler);
        }

        public abstract class Base : I
        {
            private readonly List<Binding.HostApp.I> mBinders = new List<Binding.HostApp.I>();
            private Factory.I mFactory;
            private InvalidHostElementHandler.I mInvalidHostElementHandler;

            public IList<Binding.HostApp.I> GetBinders()
            {
                // Callers get the backing list itself, not a copy, so any change they make shows
                // up in later calls.
                return mBinders;
            }

            public void SetInvalidHostElementHandler(InvalidHostElementHandler.I iHandler)
            {
                // Passing null turns reporting off; a later call replaces the earlier handler.
                mInvalidHostElementHandler = iHandler;
            }

            protected void AddBinder(Binding.HostApp.I iBinder)
            {
                mBinders.Add(iBinder);
            }

            protected void AddBinders(IEnumerable<Binding.HostApp.I> iBinders)
            {
                // Duplicates are kept, and a null sequence makes AddRange throw
                // ArgumentNullException.
                mBinders.AddRange(iBinders);
            }

            /// <summary>The factory made by vCreateFactory (once).</summary>
            protected Factory.I GetFactory()
            {
                // If vCreateFactory returned null, it runs again on the next call.
                if (mFactory == null)
                {
                    mFactory = vCreateFactory();
                }
                return mFactory;
            }

            protected void ReportInvalidItem(string iName)
            {
                // With no handler set, the report is dropped.
                if (mInvalidHostElementHandler != null)
                {
                    mInvalidHostElementHandler.ReportInvalidHostElement(iName);
                }
            }

            protected abstract Factory.I vCreateFactory();
        }
    }
}
