using SelriLia;
using ValneZa.SharedCode;

using static SelriLia.DebugLogger;

namespace PointsLoader
{
    /// <summary>
    /// Process-wide log front end; the first call of either method creates the logger and registers
    /// it, so logging works before any file name is set.
    /// </summary>
    public static class Logger
    {
        #region private

        /// <summary>
        /// A private implementation of a contract logger. Defers back to 
        /// the LoggerWithDelayedWriteCapability think.
        /// </summary>
        private class ConcreteLogger : CONTRACTS.Logger.ContractLoggerBase
        {
            public ConcreteLogger()
            { }

            protected override void vLogContractErrorMessage(string message)
            {
                // Contract failures and ordinary log lines end up in the same delayed-write log.
                LoggerWithDelayedWriteCapability.WriteToLog(message);
            }

            internal void SetFileName(string iFileName)
            {
                LoggerWithDelayedWriteCapability.SetFileName(iFileName);
            }

            internal void WriteToLog(string iMessageToWrite)
            {
                LoggerWithDelayedWriteCapability.WriteToLog(iMessageToWrite);
            }
        }

        /// <summary>
        /// A singleton logger system that local handlers to our calls to WriteToLog
        ///   
        /// This class will register itself with the local 
        /// IContractLogger system as apporpriate. And registers itsel as a instance
        /// of an encrypter
        /// </summary>
        private static ConcreteLogger sLogger;
        #endregion 

        internal static void WriteToLog(string iMessageToWrite)
        {
            InitializeLogger();
            sLogger.WriteToLog(iMessageToWrite);
        }

        internal static void SetFileName(string iFileName)
        {
            InitializeLogger();
            sLogger.SetFileName(iFileName);
        }

        /// <summary>
        /// Not thread-safe: two first calls at once could create and register two loggers.
        /// </summary>
        private static void InitializeLogger()
        {
            if (sLogger == null)
            {
                sLogger = new ConcreteLogger();

                // Register this whole thing. 
                // Ideally we want to register this instance with the 
                // process-wide par of this system which is in our GLOBAL.
                CONTRACTS.RegisterContractMessageEncrypter(
                    MELROZOEncryptionEngine.Simple.Create());

                CONTRACTS.RegisterContractsLogger(sLogger);
            }
        }

        
    }
}
