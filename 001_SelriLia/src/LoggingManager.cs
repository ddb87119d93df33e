/*
 * Keeps shared run state: an input directory, an output directory and a fatal-error flag. Create
 * returns the writable I, and code that only needs to read can be handed the same object as IRO.
 */
namespace SelriLia
{
	public static class LoggingManager
    {
        public static I Create()
        {
            return new Concrete();
        }

        private class Concrete : I
        {
            /// <summary>
            /// Starts false and can only be set to true, by SignalFatalErrorOccurred. Nothing
            /// resets it for the life of the object.
            /// </summary>
            private bool mFatalErrorOccured = false;
            /// <summary>
            /// Both directories stay null until set. The setters store whatever they are given,
            /// including null, without any check.
            /// </summary>
            private string mInputDirectory = null;
            private string mOutputDirectory = null;


			public Concrete()
			{
			}

			public bool FatalErrorOccured
            {
                get
                {
                    return mFatalErrorOccured;
                }
            }

            public string InputDirectory
            {
                get
                {
                    
                    return mInputDirectory;
                }
            }

            public string OutputDirectory
            {
                get
                {
                    return mOutputDirectory;
                }
            }

            public void SetInputDirectory(string inputDirectory)
            {
                mInputDirectory = inputDirectory;
            }

            public void SetOutputDirectory(string outputDirectory)
            {
                mOutputDirectory = outputDirectory;
            }

            /// <summary>
            /// Calling this more than once has the same effect as calling it once.
            /// </summary>
            public void SignalFatalErrorOccurred()
            {
                mFatalErrorOccured = true;
            }
        }
        public interface IRO
        {
            string InputDirectory
            {
                get;
            }
            string OutputDirectory
            {
                get;
            }
            bool FatalErrorOccured
            {
                get;
            }
        }
        public interface I : IRO
        {
            void SetInputDirectory(string inputDirectory);
            void SetOutputDirectory(string outputDirectory);
            void SignalFatalErrorOccurred();
        }
    }
}
