using System.Windows.Forms;

namespace FieldBridge
{
    /// <summary>The sign-in window of the OAuth2 trackers: a browser filling a form; the bridges navigate it and watch its Navigated event.</summary>
    public partial class WebBrowserLogin : Form
    {
        public WebBrowser Browser;

        public WebBrowserLogin()
        {
            Browser = new WebBrowser { Dock = DockStyle.Fill };
            Controls.Add(Browser);
            Text = "Sign in";
            ClientSize = new System.Drawing.Size(800, 700);
            StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
