/*
 * Builds and shows a modal sign-in form in code. The ref parameters carry the pre-filled user name
 * in, and carry the typed name, password and the user's choice back out.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ValneZa
{
    public static partial class MELROZOFormsPopupDialogs
    {
        /// <summary>
        /// Asks for a user name (shown pre-filled) and a password. OK sets ioOKSelected and hands both
        /// back; Cancel or closing the dialog sets ioCancelled. After a failed attempt
        /// (iIsFirstAttempt false) the dialog says so.
        /// </summary>
        public static void GetLoginCredential(bool iIsFirstAttempt, ref string ioUserName, ref string ioPassword, ref bool ioOKSelected, ref bool ioCancelled)
        {
            using (var form = new Form { Text = "Sign in", FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(320, 150) })
            {
                var message = new Label { Text = iIsFirstAttempt ? "Enter your user name and password." : "The sign-in failed. Please try again.", Location = new System.Drawing.Point(10, 10), AutoSize = true };
                var userNameLabel = new Label { Text = "User name", Location = new System.Drawing.Point(10, 43), AutoSize = true };
                // A null incoming name shows as an empty box.
                var userName = new TextBox { Name = "UserName", Text = ioUserName ?? "", Location = new System.Drawing.Point(100, 40), Width = 210 };
                var passwordLabel = new Label { Text = "Password", Location = new System.Drawing.Point(10, 73), AutoSize = true };
                // The password box always starts empty; the incoming ioPassword is never shown and
                // is only overwritten on OK.
                var password = new TextBox { Name = "Password", UseSystemPasswordChar = true, Location = new System.Drawing.Point(100, 70), Width = 210 };
                // Each button's DialogResult closes the modal form with that result; AcceptButton
                // and CancelButton below also tie the buttons to Enter and Escape.
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(150, 110) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(235, 110) };
                form.Controls.AddRange(new Control[] { message, userNameLabel, userName, passwordLabel, password, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                // Anything but OK counts as cancelled, whether the Cancel button, Escape or the
                // close box, so the two flags always end up opposite.
                ioOKSelected = form.ShowDialog() == DialogResult.OK;
                ioCancelled = !ioOKSelected;
                // On cancel, both ref strings keep what the caller passed in.
                if (ioOKSelected)
                {
                    ioUserName = userName.Text;
                    ioPassword = password.Text;
                }
            }
        }
    }
}
