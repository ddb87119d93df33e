using System;
using System.Linq;

namespace SelriLia
{
    public static class ControlInfo
    {
        public interface IRO 
        {
            string Id { get; }
            string DisplayName { get; }
            string ImageFileName { get; }
            string LoggingName { get; }
            MELROZOToolTip ToolTip { get; }
            bool IsToolTipNecessary { get; }
        }

        public interface I: IRO
        {
            bool IsLoggingAllowed { get; }
            void SetId(string iId);
            void SetDisplayName(string iDisplayName);
            void SetImageFileName(string iImageFileName);
            void SetToolTip(MELROZOToolTip iToolTip);
            void SetDialogName(string iDialogIdentifier);
        }
        
        /// <summary>
        /// Only internalName, displayName and loggingName have no default; imageFileName and the
        /// tooltip default to null, and logging defaults to allowed.
        /// </summary>
        public static I Create(string internalName, string displayName, string loggingName, string imageFileName = null, MELROZOToolTip iMELROZOToolTip = null, bool isToolTipNecessary = false, bool isLoggingAllowed = true)
        {
            return new Concrete(internalName, displayName, loggingName, imageFileName, iMELROZOToolTip, isToolTipNecessary, isLoggingAllowed);
        }
        
        private class Concrete: ControlInfo.I
        {
            string mInternalName = null;
            string mDisplayName = null;
            string mImageFileName = null;
            string mLoggingName = null;
            MELROZOToolTip mToolTip = null;
            bool mIsToolTipNecessary = false;

            string mDialogName = null;
            bool mIsLoggingAllowed = false;

            public Concrete(string internalName, string displayName, string loggingName, string imageFileName, MELROZOToolTip iMELROZOToolTip, bool isToolTipNecessary, bool isLoggingAllowed)
            {
                this.mInternalName = internalName;
                this.mDisplayName = displayName;
                this.mImageFileName = imageFileName;
                this.mToolTip = iMELROZOToolTip;
                this.mIsToolTipNecessary = isToolTipNecessary;
                this.mIsLoggingAllowed = isLoggingAllowed;
                // A null loggingName falls back to internalName without spaces, e.g. "Save File"
                // becomes "SaveFile"; in that case internalName must be non-null.
                if (loggingName == null)
                {
                    loggingName = internalName.Replace(" ", "");
                }
                // A supplied name that contains spaces is still accepted once they are stripped,
                // but a contract failure is reported.
                if (loggingName.Contains(" "))
                {
                    loggingName = loggingName.Replace(" ", "");
                    CONTRACTS.Fail("Logging name cannot contain spaces.");
                }
                // Computed once here; SetId later changes Id but not this name.
                this.mLoggingName = loggingName;
            }

            public string DisplayName
            {
                get
                {
                    return mDisplayName;
                }
            }

            public string Id
            {
                get
                {
                    return mInternalName;
                }
            }

            public string ImageFileName
            {
                get
                {
                    return this.mImageFileName;
                }
            }

            public MELROZOToolTip ToolTip
            {
                get
                {
                    return mToolTip;
                }
            }

            public bool IsToolTipNecessary
            {
                get
                {
                    return mIsToolTipNecessary;
                }
            }

            /// <summary>
            /// Joins the dialog name and the logging name with a double underscore, so dialog
            /// "Export" and name "SaveFile" give "Export__SaveFile". With no dialog name it reports
            /// a contract failure and returns the logging name alone, so SetDialogName is expected
            /// to be called first.
            /// </summary>
            public string LoggingName
            {
                get
                {
                    string name = string.Empty;
                    if (!string.IsNullOrEmpty(mDialogName))
                    {
                        name = name + mDialogName + "__";
                    }
                    else
                    {
                        CONTRACTS.Fail("dialog name is not valid");
                    }
                    name = name + mLoggingName;
                    return name;
                }
            }

            public bool IsLoggingAllowed
            {
                get
                {
                    return mIsLoggingAllowed;
                }
            }

            public void SetId(string value)
            {
                this.mInternalName = value;
            }

            public void SetDisplayName(string iDisplayName)
            {
                this.mDisplayName = iDisplayName;
            }

            public void SetImageFileName(string iImageFileName)
            {
                this.mImageFileName = iImageFileName;
            }

            public void SetToolTip(MELROZOToolTip iToolTip)
            {
                this.mToolTip = iToolTip;
            }

            public void SetDialogName(string iDialogIdentifier)
            {
                this.mDialogName = iDialogIdentifier;
            }

        }
    }
}
