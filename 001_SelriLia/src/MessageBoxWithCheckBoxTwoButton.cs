/*
 * Builds a dialog with a message, a check box and Yes and Cancel buttons that close it with
 * DialogResult.Yes or DialogResult.Cancel, and lets the caller read whether the box was ticked.
 */
using System.Windows.Forms;

namespace SelriLia
{
    public partial class MessageBoxWithCheckBoxTwoButton : Form
    {
        public static MessageBoxWithCheckBoxTwoButton Create(string applicationName, string messageText, string checkBoxText)
        {
            return new MessageBoxWithCheckBoxTwoButton(applicationName, messageText, checkBoxText);
        }

        private MessageBoxWithCheckBoxTwoButton(string applicationName, string messageText, string checkBoxText)
        {
            // Must run first, since the next lines overwrite the designer's placeholder texts.
            InitializeComponent();

            Text = applicationName;
            mMainLabel.Text = messageText;
            mCheckBox.Text = checkBoxText;
        }

        internal bool IsDoNotShowMessageAgainCheckboxChecked()
        {
            return mCheckBox.Checked;
        }
    }
}
