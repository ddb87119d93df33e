/*
 * Runs a given action when the object is disposed, so a using block can make sure clean-up code
 * runs on exit.
 */
namespace SelriLia
{
    using System;

	public class OnDisposeAction : IDisposable
    {
        private Action mThingToDoAtDispose;
        bool disposedValue = false; // To detect redundant calls
        public OnDisposeAction(Action iThingToDoAtDispose)
        {
            mThingToDoAtDispose = iThingToDoAtDispose;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes the action run at most once, so later Dispose calls do nothing. A
            // null action is simply skipped.
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (mThingToDoAtDispose != null)
                    {
                        mThingToDoAtDispose.Invoke();
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
