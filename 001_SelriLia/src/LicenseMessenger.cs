/*
 * Shows license messages in simple popup dialogs. Warnings are limited to one per process; errors
 * are shown every time.
 */
using System;

namespace SelriLia
{
    ///<summary>the static class for holding the license checker</summary>
    public static class LicenseMessenger
    {
        ///<summary>The Warning class</summary>
        public static class Warning
        {
            /// <summary>
            /// Static, so the flag is shared by all callers for the life of the process and is
            /// never reset here.
            /// </summary>
            private static bool sHaveShownLicenseWarnings;

            ///<summary>Show a warning</summary>
            public static void Show(MessageLocalized.I warningMessage, string applicationName, DateTime? iDateOfExpirationForVerityCore, string iKeyId)
            {
                if (sHaveShownLicenseWarnings == false)
                {
                    // Set before showing, so any call made while the dialog is open is ignored as
                    // well.
                    sHaveShownLicenseWarnings = true;
                    PopupMessenger.ShowSimpleDialog(warningMessage, applicationName);
                }
            }
        }

        ///<summary>The Error class</summary>
        public static class Error
        {
            ///<summary>Show an Error</summary>
            public static void Show(MessageLocalized.I message, string applicationName)
            {
                PopupMessenger.ShowSimpleDialog(message, applicationName);
            }
        }
    }
}
