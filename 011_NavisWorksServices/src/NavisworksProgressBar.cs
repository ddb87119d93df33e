/*
 * Wraps a progress display behind a step counter so callers can report work either one step at a
 * time or as a fraction from 0 to 1. Start chooses the backing bar: the Navisworks application
 * progress when dialogs and reports are shown, otherwise a simple bar sized to the step count.
 * Update, IsCanceled and Stop all feed the current fraction into that bar through
 * UpdateProgressBarAndRefreshCurrentStep, which keeps the step counter and the fraction in step
 * with each other. Start must come before the other calls; Stop or Dispose releases the backing
 * bar, and a later Start creates a new one.
 */
using System;
using System.Threading;
using ValneZa;
using Autodesk.Navisworks.Api;
using SelriLia;

namespace NavisWorksServices
{
    public class NavisworksProgressBar : IProgressBar
    {
        #region Factory
        /// <summary>
        /// Only stores the settings; no bar is shown until Start is called.
        /// </summary>
        public NavisworksProgressBar(int totalNumberOfSteps, string iTitle, string iMessage)
        {
            mProgressBar = null;
            mTitle = iTitle;
            mMessage = iMessage;
            mCurrentStep = 0;
            mTotalSteps = totalNumberOfSteps;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Pushes the current fraction to the bar before reading its cancel flag, so polling for
        /// cancellation also refreshes the display. Before Start, or after Stop, it reports false.
        /// </summary>
        public bool IsCanceled()
        {
            bool wasCanceled = false;
            if (mProgressBar != null)
            {
                UpdateCurrentFraction();
                wasCanceled = this.mProgressBar.IsCanceled;
            }
            return wasCanceled;
        }
        /// <summary>
        /// Does nothing if a bar already exists. The Navisworks bar needs no Start call because it
        /// begins in its constructor, while the simple bar must be started explicitly.
        /// </summary>
        public void Start()
        {
            if (mProgressBar == null)
            {
                try
                {
                    if (ApplicationTools.SingletonInstance.ShowDialogsandHTMLReports)
                    {
                        mProgressBar = ProgressBarAbstraction.CreateNavisworksProgressBar(mTitle, mMessage);
                    }
                    else
                    {
                        mProgressBar = ProgressBarAbstraction.CreateSimple(mTotalSteps, mTitle, mMessage);
                        mProgressBar.Start();
                    }
                }
                catch (Exception e)
                {
                    // A failed creation leaves the field null, so the next Start tries again.
                    mProgressBar = null;
                    CONTRACTS.Fail(e.Message);
                }
            }
        }
        /// <summary>
        /// A missing bar is reported only when dialogs are shown, because the assertion passes
        /// whenever dialogs are off.
        /// </summary>
        public void Stop()
        {
            if (mProgressBar == null)
            {
                CONTRACTS.Assert(!ApplicationTools.SingletonInstance.ShowDialogsandHTMLReports, "Attempting to end a null progress bar, try calling Start at some point before calling Stop.");
            }
            else
            {
                // Refreshes the bar and then forces it to 100% before closing it; Update(1) also
                // sets mCurrentStep to mTotalSteps.
                this.IsCanceled();
                this.Update(1);
                this.mProgressBar.Stop();
                // Clearing the field lets Dispose skip a second Stop and lets a later Start build
                // a fresh bar.
                this.mProgressBar = null;
            }
        }
        /// <summary>
        /// Counts one step. For example, with 4 total steps the third call gives 3 / 4 = 0.75. The
        /// lock uses the static sLock object as a monitor, so it is shared by every instance.
        /// </summary>
        public void Update()
        {
            lock (sLock)
            {
                if (0 != mTotalSteps)
                {
                    this.mCurrentStep++;
                    this.UpdateCurrentFraction();
                }
                else
                {
                    // With zero total steps no fraction can be computed, so the bar is cancelled
                    // and set to 0 instead; this path needs a bar, because Start must have been
                    // called.
                    this.mProgressBar.Cancel();
                    this.Update(0);
                }
            }
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Fractions above 1 never reach the bar. Counting one step past the total only triggers
        /// the tolerance assertion, and the display stays where it was.
        /// </summary>
        private void UpdateCurrentFraction()
        {
            double wCurrentFraction = this.GetCurrentFraction();

            if (wCurrentFraction <= 1.0)
            {
                this.UpdateProgressBarAndRefreshCurrentStep(wCurrentFraction, false);
            }
            else
            {
                CONTRACTS.Assert(wCurrentFraction < 1.0 + Constants.FloatingPointTolerance, "fractionDone is out of range:: value:");
            }
        }

        /// <summary>
        /// When refreshCurrentStep is true the step counter is rebuilt from the fraction. For
        /// example, 10 total steps at 0.37 gives Floor(3.7) = 3, so later step-by-step Update calls
        /// continue from step 3.
        /// </summary>
        private void UpdateProgressBarAndRefreshCurrentStep(double fractionDone, bool refreshCurrentStep)
        {
            if (mProgressBar == null)
            {
                CONTRACTS.Assert(!ApplicationTools.SingletonInstance.ShowDialogsandHTMLReports, "Attempting to update a null progress bar, try calling Start at some point before calling Update.");
            }
            else
            {
                if (fractionDone <= 1.0)
                {
                    if (refreshCurrentStep)
                    {
                        this.mCurrentStep = (int)Math.Floor(mTotalSteps * fractionDone);
                    }
                    this.mProgressBar.Update(fractionDone);
                }
                else
                {
                    CONTRACTS.Fail("fraction Done is out of range");
                }
            }
        }
        #endregion
        #region IProgressBar

        /// <summary>
        /// Fraction-based entry point; it also moves the step counter so the two reporting styles
        /// stay consistent.
        /// </summary>
        public void Update(double fractionDone)
        {
            UpdateProgressBarAndRefreshCurrentStep(fractionDone, true);
        }
        #endregion
        #region IDisposable Support
        /// <summary>
        /// disposedValue makes repeated Dispose calls do nothing. A bar that is still running is
        /// stopped, which also drives it to 100% first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (mProgressBar != null)
                    {
                        Stop();
                    }
                    mProgressBar = null;
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region IProgressBar members
        public OnDisposeAction HideProgressbar()
        {
            CONTRACTS.FailNotImplemented();
            return null;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Gives 0 when mTotalSteps is 0, as no fraction can be computed then.
        /// </summary>
        private double GetCurrentFraction()
        {
            double v = 0 == mTotalSteps ? 0 : ((double)mCurrentStep) / ((double)mTotalSteps);
            CONTRACTS.Assert(v <= 1.0, "Progress is more than 100%");
            return v;
        }
     
        #endregion
        #region private members
        /// <summary>
        /// Number of steps reported so far; the fraction is this value divided by mTotalSteps.
        /// </summary>
        private int mCurrentStep;
        private int mTotalSteps;
        /// <summary>
        /// Static, so every instance takes the same lock in Update.
        /// </summary>
        private static Mutex sLock = new Mutex(false, "progressBar");
        private readonly string mTitle;
        private readonly string mMessage;
        private bool disposedValue; // To detect redundant calls
        #endregion

        #region private factories
        /// <summary>
        /// Hides the two concrete bar kinds behind interface I, so the outer class uses the same
        /// Cancel, Update, Stop and IsCanceled calls for both.
        /// </summary>
        private class ProgressBarAbstraction
        {
            #region public interface
            public interface I
            {
                void Cancel();
                void Start();
                void Stop();
                void Update(double fractionDone);

                bool IsCanceled { get; set; }
            }
            #endregion
            #region internal methods
            internal static I CreateNavisworksProgressBar(string iTitle, string iMessage)
            {
                return new ConcreteNavisworksProgressBar(iTitle, iMessage);
            }

            internal static I CreateSimple(int iNumSteps, string iTitle, string iMessage)
            {
                return new ConcreteSimpleProgressBar(iNumSteps, iTitle, iMessage);
            }

            #endregion internal methods
            #region inner classes

            /// <summary>
            /// Backed by the Navisworks Progress object returned by Application.BeginProgress. It
            /// counts as started as soon as it is constructed.
            /// </summary>
            private class ConcreteNavisworksProgressBar : I
            {
                #region private
                private Progress mProgressBar;
                /// <summary>
                /// Static, so reads of the cancel flag and updates are serialized across every
                /// instance of this class.
                /// </summary>
                private static Mutex sMutexLock = new Mutex();
                #endregion private
                public ConcreteNavisworksProgressBar(string iTitle, string iMessage)
                {
                    mProgressBar = Application.BeginProgress(iTitle, iMessage);
                }
                
                public bool IsCanceled
                {
                    get
                    {
                        sMutexLock.WaitOne();
                        
                        // If there is no Progress object the getter answers true, so a caller
                        // polling for cancellation stops its work.
                        var value = true;
                        if (null != mProgressBar)
                        {
                            value = mProgressBar.IsCanceled;
                        }
                        else
                        {
                            CONTRACTS.Fail("progress bar is null while trying to get cancelled status.");
                        }
                        
                        sMutexLock.ReleaseMutex();

                        return value;
                    }

                    set
                    {
                       
                        if (null != mProgressBar)
                        {
                            // Assigning false has no effect; a cancellation cannot be undone.
                            if (value) //only if TRUE
                            {
                                mProgressBar.Cancel();
                            }
                        }
                        else
                        {
                            CONTRACTS.Fail("progress bar is null while trying to set cancelled status.");
                        }
                        
                    }
                }


                public void Cancel()
                {
                    if (null != mProgressBar)
                    {
                        mProgressBar.Cancel();
                    }
                    else
                    {
                        CONTRACTS.Fail("progress bar is null while trying to set cancelled status.");
                    }
                }

                public void Start()
                {
                    CONTRACTS.FailNotImplemented();
                }
                
                /// <summary>
                /// Ends the progress through the Application rather than through the stored
                /// Progress object.
                /// </summary>
                public void Stop()
                {
                    if (null != mProgressBar)
                    {
                        Application.EndProgress();
                    }
                }
                public void Update(double fractionDone)
                {
                    sMutexLock.WaitOne();

                    if (null != mProgressBar)
                    {
                        try
                        {
                            // Exceptions thrown by the Navisworks update are turned into a
                            // contract failure, so the mutex is still released afterwards.
                            mProgressBar.Update(fractionDone);
                        }
                        catch (Exception e)
                        {
                            CONTRACTS.Fail(e.Message);
                        }
                    }
                    else
                    {
                        CONTRACTS.Fail("Progress bar is null while trying to update.");
                    }

                    sMutexLock.ReleaseMutex();
                }
            }
            /// <summary>
            /// Thin adapter over ProgressBarSimple. Cancelling it maps to stopping the simple bar,
            /// because that bar is asked for its cancel state through IsCanceled() rather than
            /// cancelled directly.
            /// </summary>
            private class ConcreteSimpleProgressBar : I
            {
                private ProgressBarSimple.I mProgressBar;

                public ConcreteSimpleProgressBar(int iNumSteps, string iTitle, string iMessage)
                {
                    mProgressBar = ProgressBarSimple.Create(iNumSteps, iTitle, iMessage);
                }

                public bool IsCanceled
                {
                    get
                    {
                        // Reports cancelled when no bar exists, as in the Navisworks variant.
                        var value = true;
                        if (mProgressBar != null)
                        {
                            value = mProgressBar.IsCanceled();
                        }
                        else
                        {
                            CONTRACTS.Fail("progress bar is null while trying to get cancelled status.");
                        }

                        return value;
                    }

                    set
                    {
                        if (null != mProgressBar)
                        {
                            if (value) //only if TRUE
                            {
                                mProgressBar.Stop();
                            }
                        }
                        else
                        {
                            CONTRACTS.Fail("progress bar is null while trying to set cancelled status.");
                        }
                    }
                }


                public void Cancel()
                {
                    if (mProgressBar != null)
                    {
                        mProgressBar.Stop();
                    }
                    else
                    {
                        CONTRACTS.Fail("progress bar is null while trying to set cancelled status.");
                    }
                }

                public void Start()
                {
                    if (mProgressBar != null)
                    {
                        mProgressBar.Start();
                    }
                    else
                    {
                        CONTRACTS.Fail("We do not have a progress bar");
                    }
                }

                public void Stop()
                {
                    if (mProgressBar != null)
                    {
                        mProgressBar.Stop();
                    }
                }

                public void Update(double fractionDone)
                {
                    if (mProgressBar != null)
                    {
                        mProgressBar.Update(fractionDone);
                    }
                    else
                    {
                        CONTRACTS.Fail("Progress bar is null while trying to update.");
                    }
                }
            }
            #endregion inner classes
        }
        /// <summary>
        /// Null until Start succeeds, and null again after Stop or Dispose.
        /// </summary>
        private ProgressBarAbstraction.I mProgressBar;
        #endregion private factory
    }
}
