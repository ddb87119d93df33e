namespace SelriLia
{
    using System;
    using System.Linq;
    using System.Diagnostics;
	using System.Text;

    public static partial class EmailSender
    {
        public static I Create()
        {
            return new Concrete();
        }

        /// <summary>
        /// Builds a new sender on each call and leaves subject, body, cc and expiration null, so
        /// the URI is just "mailto:" followed by the address.
        /// </summary>
        public static void SendEmailTo(string iEmailAddress)
        {
            I emailSender = Create();
            emailSender.SendEmailTo(iEmailAddress);
        }
        private class Concrete : I
        {
            /// <summary>
            /// The constructor copies the sendEmailTo field into this one, and SendEmailTo only
            /// ever invokes this field.
            /// </summary>
            private Action<string, string, string, string, string> mSendEmailAction;

            public Concrete()
            {
                mSendEmailAction = sendEmailTo;
            }

            public void SendEmailTo(string iEmailAddress, string iEmailSubject = null, string iEmailBody = null, string iCCEmailAddress = null, string iExpirationDateForFeature = null)
            {
                mSendEmailAction.Invoke(iEmailAddress, iEmailSubject, iEmailBody, iCCEmailAddress, iExpirationDateForFeature);
            }

            private Action<string, string, string, string, string> sendEmailTo = (string iEmailAddressString, string iEmailSubject, string iEmailBody, string iCCEmailAddress, string iExpirationDateForFeature) =>
            {
                if (iEmailAddressString != null)
                {
                    StringBuilder combinedEmailString = new StringBuilder();
                    if (iEmailAddressString.Contains('@'))
                    {
                        combinedEmailString.Append("mailto:" + iEmailAddressString);
						// The first part present follows a '?', each later one a '&'.
						string lSeparator = "?";
						if (iEmailSubject != null)
						{
							// The subject and body are URL-escaped, so spaces, '&', '#' or '?'
							// inside them stay part of their own field; the cc value is not.
							combinedEmailString.Append("?subject=" + Uri.EscapeDataString(iEmailSubject));
							lSeparator = "&";
						}
						if (iEmailBody != null)
						{
							combinedEmailString.Append(lSeparator + "body=" + Uri.EscapeDataString(iEmailBody));
							lSeparator = "&";

							// this is only appended if the body isn't null.
							if (iExpirationDateForFeature != null)
							{
								// The expiration text and a trailing period are escaped and joined
								// straight onto the body value, with no separator or field name of
								// their own.
								combinedEmailString.Append(Uri.EscapeDataString(iExpirationDateForFeature + "."));
							}
						}
						if(iCCEmailAddress != null)
						{
							// A cc value with no '@' is dropped silently, and the rest of the URI
							// is still sent.
							if(iCCEmailAddress.Contains("@"))
							{
								combinedEmailString.Append(lSeparator + "cc=" + iCCEmailAddress);
							}
						}
                        
                        // For address A, subject "Hi there", no body and cc C, the string started
                        // here is "mailto:A?subject=Hi%20there&cc=C".
                        Process.Start(combinedEmailString.ToString());
                    }
                    else
                    {
                        CONTRACTS.Fail("Email address does not contain @ symbol.");
                    }
                }
                else
                {
                    CONTRACTS.Fail("Email address is null");
                }
            };
        }

        public interface I : IRO
        {
            void SendEmailTo(string licensingEmail, string emailSubject = null, string emailBody = null, string ccEmailAddress = null, string iExpirationDateForFeature = null);
        }
    }
}
