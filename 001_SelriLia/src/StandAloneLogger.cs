/*
 * Writes timestamped lines to one log file, opening and closing the file on every write so no
 * handle stays open between calls. Constructing a logger overwrites any existing file with a first
 * line holding the local creation time. Later WriteTo calls append, and each line is prefixed with
 * the current UTC time as month/day/year hours:minutes:seconds.milliseconds.
 */
namespace SelriLia
{
	using System;
	using System.IO;

	public static partial class StandAloneLogger
	{
		public static I Create(string iLogFilePath)
		{
			return new Concrete(iLogFilePath);
		}

		private class Concrete : I
		{
			private string mLogFilePath;
			public Concrete(string iLogFilePath)
			{
				mLogFilePath = iLogFilePath;

				String timeNow = "Created on : " + ToDisplayString(System.DateTime.Now.ToLocalTime()) + " Local " + System.Environment.NewLine;
				WriteTo(timeNow, false);
			}

			private static string ToDisplayString(DateTime iTime)
			{
				return iTime.ToString("MM/dd/yyyy HH:mm:ss.fff");
			}

			public void WriteTo(string iMessage)
			{
				WriteTo(iMessage, true);
			}

			private void WriteTo(string iMessage, bool iAppend)
			{
				using (StreamWriter w = new StreamWriter(mLogFilePath, iAppend))
				{
					w.Write(ToDisplayString(System.DateTime.Now.ToUniversalTime()) + " UTC : " + iMessage);
					w.WriteLine();
					w.Close();
				}
			}
		}
		public interface IRO
		{
			void WriteTo(string iMessage);
		}
	}
}
