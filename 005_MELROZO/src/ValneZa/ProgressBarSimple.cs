/*
 * Reports progress only to the debug log: Start writes the title and message, each Update writes
 * the title with a percentage, and Stop sets the flag that IsCanceled returns.
 */
using SelriLia;

namespace ValneZa
{
    /// <summary>A progress bar without a window (dialogs off): it keeps the fraction done and writes it to the debug log.</summary>
    public static partial class ProgressBarSimple
    {
        public interface I
        {
            /// <summary>True once stopped.</summary>
            bool IsCanceled();

            void Start();

            void Stop();

            void Update(double fractionDone);
        }

        public static I Create(int iNumberOfSteps, string iTitle, string iMessage)
        {
            return new Concrete(iTitle, iMessage);
        }

        private class Concrete : I
        {
            private readonly string mTitle;
            private readonly string mMessage;
            private bool mStopped;

            public Concrete(string iTitle, string iMessage)
            {
                mTitle = iTitle;
                mMessage = iMessage;
            }

            public bool IsCanceled()
            {
                return mStopped;
            }

            public void Start()
            {
                // Start clears the flag, so a bar that is stopped and then started again reports
                // not canceled.
                mStopped = false;
                DebugLogger.WriteTo(mTitle + ": " + mMessage);
            }

            public void Stop()
            {
                mStopped = true;
            }

            public void Update(double fractionDone)
            {
                // Writes the fraction as a whole percentage, so 0.456 gives "Title: 46%"; Update
                // does not look at the stopped flag.
                DebugLogger.WriteTo(mTitle + ": " + (fractionDone * 100).ToString("F0") + "%");
            }
        }
    }
}
