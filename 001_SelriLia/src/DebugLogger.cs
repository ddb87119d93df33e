/*
 * Writes diagnostic text to Log.txt in the application data folder when debug logging has been
 * switched on by a marker file. The static constructor decides once per process whether logging is
 * on. WriteTo serialises writes through a named mutex, and WriteToDebugLogger overwrites the file
 * on the first write and appends afterwards. WriteToIfDifferent filters out repeats per
 * caller-supplied Guid. LoggerWithDelayedWriteCapability buffers decorated lines in memory until a
 * file name is set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;

namespace SelriLia
{
    public static class DebugLogger
    {
        /// <summary>
        /// readonly and set only in the static constructor, so a change to the marker file takes
        /// effect in the next process.
        /// </summary>
        public static readonly bool ENABLE_USER_DEBUG_LOGGING;
        private const double MAXIMUM_SIZE_OF_UNIQUE_STRING_DICTIONARY_IN_MEGABYTES = 10;
        private static string ENVIRONMENT_FILE;
        private static string ENVIRONMENT_FILE_INNER_STRING;
        /// <summary>
        /// True until the first write in this process, which starts the log file afresh.
        /// </summary>
        private static bool FIRST_TIME_OPENING_OVERRIDE_LOGFILE;

        /// <summary>
        /// Named, so it is shared by every process that opens a mutex with this name, not only by
        /// threads in this one.
        /// </summary>
        private static Mutex sMutexLock;

        private static Dictionary<Guid, HashSet<string>> sUniqueMessage;

        static DebugLogger()
        {
            DebugLogger.ENVIRONMENT_FILE = ".logging.c3dkey";
            DebugLogger.ENVIRONMENT_FILE_INNER_STRING = "<DEBUG_LOGGING_KEY>";
            DebugLogger.FIRST_TIME_OPENING_OVERRIDE_LOGFILE = true;
            DebugLogger.ENABLE_USER_DEBUG_LOGGING = false;
            sMutexLock = new Mutex(false, "LoggingLock");
            sUniqueMessage = new Dictionary<Guid, HashSet<string>>();
            string path = MELROZOApplicationDataFolderGetter.GetSeltevoAppDataFolderPath();
            //Logging
            bool? result = null;

            string envFilePath = Path.Combine(path, ENVIRONMENT_FILE);
            // Logging is enabled only if the file exists and its whole content, read as UTF-16,
            // equals the marker string; a trailing newline or any extra text leaves it off.
            if (File.Exists(envFilePath))
            {
                string text = File.ReadAllText(envFilePath, Encoding.Unicode);
                if (text == ENVIRONMENT_FILE_INNER_STRING)
                {
                    result = true;
                }
            }

            if (result == null)
            {
                DebugLogger.ENABLE_USER_DEBUG_LOGGING = false;
            }
            else
            {
                DebugLogger.ENABLE_USER_DEBUG_LOGGING = result.Value;
            }
        }

        public static void WriteTo(string iMessage)
        {
            // The finally releases the mutex even when writing throws.
            DebugLogger.sMutexLock.WaitOne();
            try
            {
                if (DebugLogger.ENABLE_USER_DEBUG_LOGGING)
                {
                    WriteToDebugLogger(iMessage);
                }
            }
            finally
            {
                DebugLogger.sMutexLock.ReleaseMutex();
            }
        }

        private static void WriteToDebugLogger(string iMessage)
        {
            string path = MELROZOApplicationDataFolderGetter.GetSeltevoAppDataFolderPath();
            // The folder path ends with a separator, so this names Log.txt inside the folder.
            string logFilename = path + "Log.txt";
            bool append = false;
            string messageToWrite = iMessage;
            // The first write overwrites any earlier file and starts it with a creation line in
            // local time; later writes append.
            if (DebugLogger.FIRST_TIME_OPENING_OVERRIDE_LOGFILE)
            {
                DebugLogger.FIRST_TIME_OPENING_OVERRIDE_LOGFILE = false;
                append = false;
                messageToWrite = "Created on : " + ToDisplayString(DateTime.Now.ToLocalTime()) + " Local " + Environment.NewLine + iMessage;
            }
            else
            {
                append = true;
            }
            WriteToFilePrivate(Decorate(messageToWrite), logFilename, append);
        }

        private static string ToDisplayString(DateTime iTime)
        {
            // The / in this custom format is replaced by the current culture's date separator.
            return iTime.ToString("MM/dd/yyyy HH:mm:ss.fff");
        }

        private static string Decorate(string iStringToWriteToLogFile)
        {
            // Every written line gets a UTC timestamp prefix, while the creation header uses local
            // time.
            return ToDisplayString(DateTime.Now.ToUniversalTime()) + " UTC : " + iStringToWriteToLogFile;
        }

        private static void WriteToFilePrivate(string iMessageToWrite, string iFileName, bool append)
        {
            using (StreamWriter writer = new StreamWriter(iFileName, append))
            {
                writer.Write(iMessageToWrite);
                writer.WriteLine();
                writer.Close();
            }
        }

        /// <summary>
        /// Each Guid gets its own set of messages already written, so the same text is written once
        /// per Guid. Sets are only filled while logging is enabled, and entries are never removed.
        /// </summary>
        public static void WriteToIfDifferent(string iMessageToPrint, Guid iGuidToIdentifyEachSeperateUsage)
        {
            if (DebugLogger.ENABLE_USER_DEBUG_LOGGING)
            {
                if (!sUniqueMessage.ContainsKey(iGuidToIdentifyEachSeperateUsage))
                {
                    sUniqueMessage.Add(iGuidToIdentifyEachSeperateUsage, new HashSet<string>());
                }

                if (!sUniqueMessage[iGuidToIdentifyEachSeperateUsage].Contains(iMessageToPrint))
                {
                    sUniqueMessage[iGuidToIdentifyEachSeperateUsage].Add(iMessageToPrint);
                    DebugLogger.WriteTo(iMessageToPrint);
                }

                // Runs after every call, so once the estimate passes the limit, every later call
                // reports a contract failure.
                CheckTheSizeOfDictionaryAbove();
            }
        }

        private static void CheckTheSizeOfDictionaryAbove()
        {
            long approximateSizeOfMemoryUsingInBytes = 0;
            foreach (KeyValuePair<Guid, HashSet<string>> guidHashsetpair in sUniqueMessage)
            {
                // The estimate counts 16 bytes per Guid plus the UTF-16 byte count of each string
                // (two bytes per char). For example, 1000 strings of 50 chars under one Guid come
                // to 100,016 bytes, about 0.095 MB.
                approximateSizeOfMemoryUsingInBytes = approximateSizeOfMemoryUsingInBytes + 16;// size of guid
                foreach (string stringInHashSet in guidHashsetpair.Value)
                {
                    approximateSizeOfMemoryUsingInBytes = approximateSizeOfMemoryUsingInBytes + Encoding.Unicode.GetByteCount(stringInHashSet);
                }
            }
            double sizeInMB = approximateSizeOfMemoryUsingInBytes / (1024.0 * 1024.0);
            if (sizeInMB > MAXIMUM_SIZE_OF_UNIQUE_STRING_DICTIONARY_IN_MEGABYTES)
            {
                string errorMessage = "ERROR: The size of the DebugLogger's unique string dictionary is larger than 10 Megabytes. Size in Megabytes = " + sizeInMB.ToString();
                CONTRACTS.Fail(errorMessage);
            }
        }

        /// <summary>
        /// Messages logged before SetFileName are kept in sBuilder. SetFileName writes them over
        /// the file and then switches to appending each later message directly. Unlike WriteTo,
        /// this class neither checks ENABLE_USER_DEBUG_LOGGING nor takes the mutex.
        /// </summary>
        public static class LoggerWithDelayedWriteCapability
        {
            private static string sFileName = null;
            private static bool sWriteToFile = false;
            private static StringBuilder sBuilder = new StringBuilder();

            public static void WriteToLog(string iStringToWriteToLogFile)
            {
                // The timestamp is taken when the message is logged, not when the buffer is
                // flushed.
                string result = Decorate(iStringToWriteToLogFile);
                if (!sWriteToFile)
                {
                    WriteToBuffer(result);
                }
                else
                {
                    WriteToFile(result);
                }
            }

            private static void WriteToFile(string iStringToWriteToLogFile)
            {
                DebugLogger.WriteToFilePrivate(iStringToWriteToLogFile, sFileName, true);
            }

            private static void WriteToBuffer(string iStringToWriteToLogFile)
            {
                sBuilder.AppendLine(iStringToWriteToLogFile);
            }

            public static void SetFileName(string iFileName)
            {
                sFileName = iFileName;
                sWriteToFile = true;
                WriteBufferToFileAndClearBuffer();
            }

            private static void WriteBufferToFileAndClearBuffer()
            {
                DebugLogger.WriteToFilePrivate(sBuilder.ToString(), sFileName, false);
                // The buffer is dropped because sWriteToFile now sends every later message
                // straight to the file.
                sBuilder = null;
            }
        }
    }
}
