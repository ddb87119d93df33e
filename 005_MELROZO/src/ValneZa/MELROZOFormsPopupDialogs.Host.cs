using System.Windows.Forms;
using SelriLia;

namespace ValneZa
{
    public static partial class MELROZOFormsPopupDialogs
    {
        /// <summary>Asks for a file to save to; wasCanceled when the user cancels (the result is then null).</summary>
        public static string ShowSaveAsDialog(string iTitle, string iFilter, string iDefaultPath, out bool wasCanceled)
        {
            using (var dialog = new SaveFileDialog { Title = iTitle, Filter = iFilter, FileName = iDefaultPath ?? string.Empty })
            {
                return ShowFileDialog(dialog, out wasCanceled);
            }
        }

        /// <summary>Asks for an existing file, starting in iPathToStartFrom; wasCanceled when the user cancels.</summary>
        public static string ShowOpenFileDialog(string iTitle, string iFilter, string iPathToStartFrom, out bool wasCanceled)
        {
            using (var dialog = new OpenFileDialog { Title = iTitle, Filter = iFilter, InitialDirectory = iPathToStartFrom ?? string.Empty })
            {
                return ShowFileDialog(dialog, out wasCanceled);
            }
        }

        private static string ShowFileDialog(FileDialog iDialog, out bool wasCanceled)
        {
            wasCanceled = iDialog.ShowDialog() != DialogResult.OK;
            return wasCanceled ? null : iDialog.FileName;
        }

        /// <summary>Shows the message under the product's name.</summary>
        public static void ShowDialog(string iMessage, Product.I iProduct)
        {
            PopupMessenger.ShowSimpleDialog(iMessage, iProduct == null ? string.Empty : iProduct.GetApplicationName());
        }

        /// <summary>True when the user answers yes.</summary>
        public static bool AskUserYesNo(string iMessage, Product.I iProduct)
        {
            bool answerWasYes, wasCanceled;
            PopupMessenger.ShowYesNoDialog(iMessage, iProduct == null ? string.Empty : iProduct.GetApplicationName(), out answerWasYes, out wasCanceled);
            return answerWasYes;
        }
    }
}
