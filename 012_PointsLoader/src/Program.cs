/*
 * Program entry point: with exactly one argument, it logs the argument, Base64-decodes it to UTF-8
 * text when PointsWriter asks for that, echoes it to the console and passes it to
 * RecapToVerityConverter.Convert as the JSON request. Any other number of arguments is only
 * logged.
 */
using System;

using ValneZa.PointsLoader;
using System.Text;

namespace PointsLoader
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // make certain we always have a log to write to.
            Logger.WriteToLog("NumberPOfArguments =" + args.Length.ToString());

            if (args.Length == 1)
            {
                string arg = args[0];

                Logger.WriteToLog("UnConverted Arg =" + arg);

                if (PointsWriter.ShouldUseBase64JsonString())
                {
                    byte[] encodedBytes = Convert.FromBase64String(arg);

                    arg = Encoding.UTF8.GetString(encodedBytes);
                }

                Logger.WriteToLog("Converted Arg =" + arg);

                Console.WriteLine(arg);

                RecapToVerityConverter.Convert(arg);
            }
        }
    }
}
