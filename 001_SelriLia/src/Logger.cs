/*
 * Line logger that writes to a file chosen with SetLogfile and notifies registered listeners after
 * each written line. With no file set, Log does nothing and raises no event.
 */
using System;
using System.IO;

namespace SelriLia
{
    public static class Logger
    {
        public static Logger.I Create()
        {
            return new Concrete();
        }

        private class Concrete : Logger.I
        {
            private StreamWriter mLogfile = null;
            public event LogSpeakHandler LogSpeak;
            /// <summary>
            /// Passed as the event arguments on every notification; it stays null unless something
            /// assigns it.
            /// </summary>
            public EventArgs e = null;

            public delegate void LogSpeakHandler(I log, System.EventArgs e);

            /// <summary>
            /// Passing null stops logging. Any earlier writer is closed first.
            /// </summary>
            public void SetLogfile(string logPath)
            {
                if (mLogfile != null)
                {
                    mLogfile.Close();
                }
                if (logPath == null)
                {
                    mLogfile = null;
                }
                else
                {
                    // Opens the file for overwrite, not append, and AutoFlush sends each line to
                    // the file as it is written.
                    mLogfile = new System.IO.StreamWriter(logPath);
                    mLogfile.AutoFlush = true;
                }
            }

            public string GetLogFilePath()
            {
                // Requires a file to be set; it reads the name from the writer's underlying
                // FileStream.
                return ((FileStream)mLogfile.BaseStream).Name;
            }

            public void Log(string singleLine)
            {
                if (mLogfile != null)
                {
                    mLogfile.WriteLine(singleLine);
                    if (LogSpeak != null)
                    {
                        LogSpeak(this, e);
                    }
                }
            }

            public void SetLogListener(Action<I, System.EventArgs> somethingWasLogged)
            {
                // Listeners accumulate: each call adds another subscriber and none are ever
                // removed.
                LogSpeak += new LogSpeakHandler(somethingWasLogged);
            }
        }

        public interface I
        {
            void SetLogfile(string logPath);

            void Log(string singleLine);

            void SetLogListener(System.Action<I, System.EventArgs> somethingWasLogged);

            string GetLogFilePath();
        }
    }
}
