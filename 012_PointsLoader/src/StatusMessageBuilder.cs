/*
 * Collects warning and error strings in one process-wide ScanStatusMessages and writes them as
 * JSON to a status file. The static wrappers create the single builder lazily, so messages added
 * anywhere during a run end up in the same file. The file is written only when at least one
 * message exists, and any type other than the two constants is dropped.
 */
using System.IO;
using RestSharp.Serialization.Json;

using SelriLia;
using ValneZa.PointsLoaderJsonDefinitions.PointsLoader;

namespace PointsLoader
{
    public static class StatusMessageBuilder
    {
        #region private
        private class ConcreteStatusMessageBuilder
        {
            private ScanStatusMessages mStatusMessages = new ScanStatusMessages();
            public ConcreteStatusMessageBuilder()
            {
            }

            internal void AddToMessage(string iType, string iMessage)
            {
                // Compared with string ==, so the match is exact and case-sensitive. An unknown
                // type is ignored without any notice.
                if (WARNING_MESSAGE_TYPE == iType)
                {
                    mStatusMessages.Warning.Add(iMessage);
                }
                else if (ERROR_MESSAGE_TYPE == iType)
                {
                    mStatusMessages.Error.Add(iMessage);
                }
            }

            internal void WriteStatusMessagesToFile(string iFilename)
            {
                // With no messages, no file is created, and an existing file at that path is left
                // as it is.
                if (0 < mStatusMessages.Warning.Count || 
                    0 < mStatusMessages.Error.Count)
                {
                    JsonSerializer serializer = new JsonSerializer();
                    string JSONString = serializer.Serialize(mStatusMessages);

                    // Passing false overwrites the file instead of appending, so each write
                    // replaces the earlier status.
                    using (StreamWriter writer = new StreamWriter(iFilename, false))
                    {
                        writer.Write(JSONString);
                        writer.WriteLine();
                        writer.Close();
                    }
                }
            }
        }


        private static ConcreteStatusMessageBuilder sMessageBuilder;

        #endregion

        internal const string WARNING_MESSAGE_TYPE = "Warning";
        internal const string ERROR_MESSAGE_TYPE = "Error";

        internal static void AddToMessage(string iType, string iMessage)
        {
            InitializeBuilder();
            sMessageBuilder.AddToMessage(iType, iMessage);
        }

        internal static void WriteStatusMessagesToFile(string iFilename)
        {
            InitializeBuilder();
            sMessageBuilder.WriteStatusMessagesToFile(iFilename);
        }

        private static void InitializeBuilder()
        {
            if (sMessageBuilder == null)
            {
                sMessageBuilder = new ConcreteStatusMessageBuilder();
            }
        }
    }
}
