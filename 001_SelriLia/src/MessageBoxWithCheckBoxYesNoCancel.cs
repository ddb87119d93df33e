using System.Drawing;
using System.Windows.Forms;

namespace SelriLia
{
    /// <summary>
    /// A message with Yes, No and Cancel buttons and a check box; the buttons close the dialog with
    /// DialogResult.Yes, No and Cancel.
    /// </summary>
    public class MessageBoxWithCheckBoxYesNoCancel : Form
    {
        private readonly CheckBox mCheckBox = new CheckBox();

        public MessageBoxWithCheckBoxYesNoCancel(string applicationName, string messageText, string doNotShowAgainText)
        {
            Text = applicationName;
            ClientSize = new Size(691, 157);
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(new TextBox { Text = messageText, Multiline = true, ReadOnly = true, BorderStyle = BorderStyle.None, Location = new Point(31, 23), Size = new Size(639, 80) });
            mCheckBox.Text = doNotShowAgainText;
            mCheckBox.AutoSize = true;
            mCheckBox.Location = new Point(24, 122);
            Controls.Add(mCheckBox);
            AddButton("Yes", DialogResult.Yes, 334);
            AddButton("No", DialogResult.No, 448);
            AddButton("Cancel", DialogResult.Cancel, 562);
        }

        private void AddButton(string text, DialogResult result, int x)
        {
            Controls.Add(new Button { Text = text, DialogResult = result, Location = new Point(x, 108), Size = new Size(108, 38) });
        }

        /// <summary>Read after ShowDialog returns: true while the do-not-show-again box is not ticked.</summary>
        public bool IsShowAgainBoxChecked()
        {
            return !mCheckBox.Checked;
        }
    }
}
