/*
 * Checks a host string character by character and, if it passes, stores it with an optional port
 * number. The port is kept as given, without any check.
 */
namespace SelriLia
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;

	public static partial class ServerAddress
	{
		public static I Create(string iIPAddress, int? iPortNumber)
		{
			bool isValid = true;
			// Every character is checked, not just up to the first bad one. Letters and digits
			// pass, as do '.', '-', '_' and the platform's two path separator characters. "srv_01"
			// passes, while "srv:80" fails on ':' and returns null after CONTRACTS.Fail.
			foreach (char c in iIPAddress)
			{
				if (!char.IsLetterOrDigit(c))
				{
					HashSet<char> allowedChars = GetAllowedChars();
					if (!allowedChars.Contains(c))
					{
						isValid = false;
					}
				}
			}

			if (!isValid)
			{
				CONTRACTS.Fail("invalid address");
				return null;
			}
			else
			{
				return new ServerAddress.Concrete(iIPAddress, iPortNumber);
			}
		}

		private static HashSet<char> GetAllowedChars()
		{
			HashSet<char> allowedChars = new HashSet<char>();
			allowedChars.Add('.');
			allowedChars.Add('-');
			allowedChars.Add('_');
			allowedChars.Add(Path.DirectorySeparatorChar);
			allowedChars.Add(Path.AltDirectorySeparatorChar);
			return allowedChars;
		}

		private class Concrete : I
		{
			private string mIPAddress;
			private int? mPortNumber;
			public Concrete(string iIPAddress, int? iPortNumber)
			{
				mIPAddress = iIPAddress;
				mPortNumber = iPortNumber;
			}

			public String IPAddress
			{
				get
				{
					return mIPAddress;
				}
			}
			public int? PortNumber
			{
				get
				{
					return mPortNumber;
				}
			}
		}

		public interface IRO
		{
			String IPAddress
			{
				get;
			}
			int? PortNumber
			{
				get;
			}
		}
	}
}
