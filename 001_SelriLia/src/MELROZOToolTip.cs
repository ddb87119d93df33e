/*
 * Holds a short and a detailed description for a tooltip. GetText joins them as the short text, a
 * newline, the detailed text and a trailing newline, and each part can also be read on its own.
 */
using System.Text;

namespace SelriLia
{
    public class MELROZOToolTip
    {
        private string mDetailedDescription;
        private string mShortDescription;

        public MELROZOToolTip(string shortDescription, string detailedDescription)
        {
            this.mShortDescription = shortDescription;
            this.mDetailedDescription = detailedDescription;
        }

        public string GetText()
        {
            StringBuilder sb = new StringBuilder(this.mShortDescription);
            sb.AppendLine();
            sb.AppendLine(this.mDetailedDescription);
            return sb.ToString();
        }

        public string GetShortDescription()
        {
            return this.mShortDescription;
        }

        public string GetLongDescription()
        {
            return this.mDetailedDescription;
        }
    }
}
