/*
 * Central check-and-report facility: Assert, AssertWarn, Fail and Warn send a failed check to
 * logging, and throw InvalidOperationException only when their switch is on (sAreOn for Assert and
 * Fail, sWarn for AssertWarn and Warn) and sDoThrow is true. Logging goes through the private
 * Manager singleton. It attaches a short stack excerpt, optionally passes the text through a
 * registered Encrypter, and hands the result to a weakly held Logger.I and to DebugLogger.WriteTo.
 * ContractLoggerBase gives registered loggers per-message throttling. As set up by the static
 * constructor, failures are logged but not thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;

namespace SelriLia
{
    public static class CONTRACTS
    {
        //------------------------------------------------------------------
        // contract stuff
        //------------------------------------------------------------------

        private static bool sAreOn;
        /// <summary>
        /// Left at its default of false, so warnings do not throw until SetWarningsOn(true) is
        /// called.
        /// </summary>
        private static bool sWarn;
        private static bool sDoThrow;

        public static bool ON
        {
            get
            {
                return sAreOn;
            }
        }
        /// <summary>
        /// Throwing is armed but contracts are off, so by default failures only reach the logger.
        /// </summary>
        static CONTRACTS()
        {
            sDoThrow = true;
            sAreOn = false;
        }

        public static void Assert(bool iShouldBeTrue, string iFailureMessage)
        {
            AssertInternal(iShouldBeTrue, iFailureMessage, sAreOn);
        }

        public static void AssertWarn(bool iShouldBeTrue, string iFailureMessage)
        {
            AssertInternal(iShouldBeTrue, iFailureMessage, sWarn);
        }

        /// <summary>
        /// The failure is logged before anything is thrown, so the message is recorded even when
        /// SignalFailure raises an exception. Passing isOn lets Assert and AssertWarn share this
        /// path while using different switches.
        /// </summary>
        private static void AssertInternal(bool iShouldBeTrue, string iFailureMessage, bool isOn)
        {
            if (!iShouldBeTrue)
            {
                WriteMessageToLogger(iFailureMessage);
            }

            if (isOn && !iShouldBeTrue)
            {
                SignalFailure(iFailureMessage);
            }
        }

        /// <summary>
        /// Unlike Assert, the message gets a "Contract Failure: " prefix. That prefix is part of
        /// the exact text ContractLoggerBase counts per message.
        /// </summary>
        public static void Fail(string iFailureMessage)
        {
            string message = "Contract Failure: " + iFailureMessage;
            WriteMessageToLogger(message);

            if (sAreOn)
            {
                SignalFailure(message);
            }
        }

        public static void Warn(string iWarningMessage)
        {
            string message = "Contract Warning: " + iWarningMessage;
            WriteMessageToLogger(message);

            if (sWarn)
            {
                SignalFailure(message);
            }
        }

        /// <summary>
        /// Lets callers that take an Action&lt;string&gt; report failures through Fail.
        /// </summary>
        public static Action<string> GetContractFailFunction()
        {
            return Fail;
        }

        public static void FailNotImplemented()
        {
            Fail("Not Implemented.");
        }

        public static void SetIsOn(bool iNewIsOnState)
        {
            sAreOn = iNewIsOnState;
        }

        public static void SetWarningsOn(bool iIsOnState)
        {
            sWarn = iIsOnState;
        }

        public static void SetThrowWhenContractsAreOn(bool iIsTrue)
        {
            sDoThrow = iIsTrue;
        }

        /// <summary>
        /// With sDoThrow false, even switched-on contracts only log.
        /// </summary>
        private static void SignalFailure(string iMessage)
        {
            if (sDoThrow)
            {
                throw new System.InvalidOperationException(iMessage);
            }
        }

        //------------------------------------------------------------------
        // end contract stuff
        //------------------------------------------------------------------
        //------------------------------------------------------------------
        // Loging stuff
        //------------------------------------------------------------------
        private static void WriteMessageToLogger(string iFailureMessage)
        {
            Manager.I managerInstance = Manager.GetSingleton();
            if (managerInstance != null)
            {
                // Exceptions from the logger are swallowed so that a failing logger cannot replace
                // or hide the contract outcome.
                try
                {
                    managerInstance.LogError(iFailureMessage);
                }
                catch (System.Exception)
                {
                }
            }
        }


        /// <summary>
        /// Registering null clears the current logger.
        /// </summary>
        public static void RegisterContractsLogger(Logger.I iLogger)
        {
            Manager.I managerInstance = Manager.GetSingleton();
            if (managerInstance != null)
            {
                managerInstance.RegisterContractsLogger(iLogger);
            }
        }

        /// <summary>
        /// Once an engine is registered, every logged contract message passes through it before
        /// reaching either logger.
        /// </summary>
        public static void RegisterContractMessageEncrypter(Encrypter.IRO iEncryptionEngine)
        {
            Manager.I managerInstance = Manager.GetSingleton();
            if (managerInstance != null)
            {
                managerInstance.RegisterEncryptionEngine(iEncryptionEngine);
            }
        }

        private static class Manager
        {
            public static Manager.I GetSingleton()
            {
                return sSingleton;
            }

            public interface I : Manager.IRO
            {
                void RegisterContractsLogger(Logger.I iLogger);

                void RegisterEncryptionEngine(Encrypter.IRO iEncryptionEngine);
            }

            public interface IRO
            {
                void LogError(string iFailureMessage);
            }

            public class ManagerConcrete : I, IRO
            {
                /// <summary>
                /// Number of stack frames kept, counted from the first frame outside the contract
                /// code.
                /// </summary>
                private const int NUMBER_OF_LINES_OF_STACK_TRACE_TO_WRITE = 5;
                //Weak reference helps to address the fact that the garbage collector can't collect this pointer as long as its in memory
                private System.WeakReference mLogger = null;
                private CONTRACTS.Encrypter.IRO mEncrypter = null;

                public ManagerConcrete()
                {
                }

                public void LogError(string iFailureMessage)
                {
                    // Skips the stack walk entirely when no live logger is registered and debug
                    // logging is off.
                    if (((mLogger != null && mLogger.IsAlive) || DebugLogger.ENABLE_USER_DEBUG_LOGGING))
                    {
                        System.Text.StringBuilder extraFailureMessage = new System.Text.StringBuilder();
                        string st = Environment.StackTrace;
                        // Splitting on each newline character with RemoveEmptyEntries drops the
                        // empty pieces that "\r\n" would otherwise leave between frames.
                        string[] ststr = st.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        int firstNonContractLine = 0;
                        int currentIndex = 0;
                        int bufferOfNonContractLinesRead = 0;
                        bool passedFirstNonContractLine = false;
                        foreach (string s in ststr)
                        {
                            // Leading frames containing "CONTRACT" or "Trace" (the stack-trace
                            // getter and this class's own methods) are skipped. Once the first
                            // other frame is seen, it and the frames after it are kept whatever
                            // they contain. For a trace of get_StackTrace,
                            // ManagerConcrete.LogError, WriteMessageToLogger, Fail, then
                            // Angle.GetValueIn, copying starts at Angle.GetValueIn.
                            if (!passedFirstNonContractLine)
                            {
                                if (!s.Contains("CONTRACT") && !s.Contains("Trace"))
                                {
                                    passedFirstNonContractLine = true;
                                }
                            }
                            if (passedFirstNonContractLine)
                            {
                                extraFailureMessage.AppendLine(s);

                                bufferOfNonContractLinesRead = bufferOfNonContractLinesRead + 1;
                                // Stops after NUMBER_OF_LINES_OF_STACK_TRACE_TO_WRITE kept frames,
                                // so at most five lines are appended.
                                if (bufferOfNonContractLinesRead >= NUMBER_OF_LINES_OF_STACK_TRACE_TO_WRITE)
                                {
                                    break;
                                }
                            }

                            currentIndex = currentIndex + 1;
                        }

                        StringBuilder failMsgbuilder = new StringBuilder();
                        failMsgbuilder.AppendLine(iFailureMessage);
                        failMsgbuilder.AppendLine(extraFailureMessage.ToString());
                        Logger.I contractLogger = null;
                        // Target is read again because the logger may have been collected after
                        // the IsAlive check; the null test below covers that case.
                        if (mLogger != null)
                        {
                            contractLogger = (CONTRACTS.Logger.I)mLogger.Target;
                        }
                        if (contractLogger != null || DebugLogger.ENABLE_USER_DEBUG_LOGGING)
                        {
                            string finalMessage = failMsgbuilder.ToString();
                            if (mEncrypter != null)
                            {
                                bool isMessageHex = true;
                                int numberOfSwappingSweeps = 1;
                                // The same encrypted text goes to both the contract logger and the
                                // debug log file.
                                finalMessage = mEncrypter.EncryptMessage(finalMessage, isMessageHex, numberOfSwappingSweeps);
                            }

                            if (contractLogger != null)
                            {
                                contractLogger.LogError(finalMessage);
                            }
                            DebugLogger.WriteTo(finalMessage);
                        }
                    }
                }

                public void RegisterContractsLogger(Logger.I iLogger)
                {
                    if (iLogger != null)
                    {
                        // Held weakly, so registering does not keep the logger alive; once it is
                        // collected, messages go only to the debug log.
                        mLogger = new System.WeakReference(iLogger, false);
                    }
                    else
                    {
                        mLogger = null;
                    }
                }

                public void RegisterEncryptionEngine(Encrypter.IRO iEncryptionEngine)
                {
                    mEncrypter = iEncryptionEngine;
                }
            }

            private static Manager.I sSingleton = new Manager.ManagerConcrete();

        }
        public static class Encrypter
        {
            public interface IRO
            {
                string EncryptMessage(string input, bool isMessageHex, int numSweeps);
            }

            public abstract class EncrypterBase : IRO
            {
                /// <summary>
                /// Because this member is internal abstract, only types in this assembly can
                /// override it, so concrete encrypters must be defined in this assembly.
                /// </summary>
                internal abstract string vEncryptMessage(string input, bool isMessageHex, int numSweeps);

                /// <summary>
                /// Public entry point that passes its arguments unchanged to the subclass
                /// implementation.
                /// </summary>
                public string EncryptMessage(string input, bool isMessageHex, int numSweeps)
                {
                    return vEncryptMessage(input, isMessageHex, numSweeps);
                }
            }
        }

        public static class Logger
        {
            public interface I
            {
                void LogError(string message);
            }

            public abstract class ContractLoggerBase : I
            {
                /// <summary>
                /// For each message text, calls 1 to 99 log it unchanged, the 100th logs it with a
                /// notice appended, and every later call is dropped.
                /// </summary>
                private static int LIMIT_FOR_ONE_MESSAGE = 100;
                /// <summary>
                /// Keyed by the text as received, before any notice is appended. Entries are never
                /// removed, so each distinct message stays counted for the life of the logger
                /// instance.
                /// </summary>
                private Dictionary<string, int> mPreviousMessageCounter = new Dictionary<string, int>();

                public ContractLoggerBase()
                {
                }

                public void LogError(string message)
                {
                    bool shouldLog = true;
                    int count = 0;
                    string key = message;
                    bool exists = mPreviousMessageCounter.TryGetValue(key, out count);
                    if (!exists)
                    {
                        mPreviousMessageCounter.Add(key, 0);
                    }

                    count = count + 1;
                    // count includes this call: TryGetValue leaves it at 0 for a new key, so the
                    // first call makes it 1.
                    if (count == LIMIT_FOR_ONE_MESSAGE)
                    {
                        message = message + Environment.NewLine + " (this message has been printed " + LIMIT_FOR_ONE_MESSAGE.ToString() + " times and will not be logged again";
                    }
                    else if (count > LIMIT_FOR_ONE_MESSAGE)
                    {
                        shouldLog = false;
                    }
                    mPreviousMessageCounter[key] = count;

                    if (shouldLog)
                    {
                        vLogContractErrorMessage(message);
                    }
                }

                /// <summary>
                /// Subclasses write the message here; this is only called for messages that pass
                /// the throttle.
                /// </summary>
                protected abstract void vLogContractErrorMessage(string message);
                
            }
        }
    }
}
