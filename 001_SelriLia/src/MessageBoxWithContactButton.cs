/*
 * Shows a message in a dialog with an OK button that closes it with DialogResult.OK, and a second
 * button that runs a caller-supplied action without closing it; with the control box turned off,
 * OK is the only button that closes the form.
 */
using System;
using System.Windows.Forms;


namespace SelriLia
{
    public partial class MessageBoxWithContactButton : Form
    {
        public static MessageBoxWithContactButton Create(MessageLocalized.I message, string applicationName, Action iAction, string iContactButtonText)
        {
            return new MessageBoxWithContactButton(message, applicationName, iAction, iContactButtonText);
        }

        private MessageBoxWithContactButton(MessageLocalized.I message, string applicationName, Action iAction, string iContactButtonText)
        {
            InitializeComponent();

            mWarningMessage.Text = message.GetDisplayMessage();
            Text = applicationName;

            // Kept for the second button's click handler; a null action is accepted here and only
            // reported when that button is clicked.
            mAction = iAction;

            mContactOBDALIXButton.Text = iContactButtonText;
        }

        private void mOKButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void mContactOBDALIXButton_Click(object sender, EventArgs e)
        {
            if (mAction != null)
            {
                mAction();
            }
            else
            {
                CONTRACTS.Fail("action is null");
            }
        }
    }
}
