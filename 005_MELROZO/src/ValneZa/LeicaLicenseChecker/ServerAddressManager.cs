using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SelriLia;

namespace ValneZa.LeicaLicenseChecker
{
    using Point = System.Drawing.Point;

    /// <summary>
    /// The licence server's address and port: kept in a small file under the application-data
    /// folder (address on the first line, port on the second, empty when none) and changed
    /// through a dialog.
    /// </summary>
    public static class ServerAddressManager
    {
        /// <summary>
        /// Shows the stored address and port and lets the user change them. OK stores them when
        /// the address is valid; otherwise the dialog says so and stays open. Cancel stores nothing.
        /// </summary>
        public static void ShowDialog()
        {
            ServerAddress.I stored = Load();
            using (var form = new Form { Text = "License server", FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(320, 150) })
            {
                var addressLabel = new Label { Text = "Address", Location = new Point(10, 13), AutoSize = true };
                var address = new TextBox { Name = "Address", Text = stored != null ? stored.IPAddress : "", Location = new Point(100, 10), Width = 210 };
                var portLabel = new Label { Text = "Port", Location = new Point(10, 43), AutoSize = true };
                var port = new TextBox { Name = "Port", Text = stored != null && stored.PortNumber.HasValue ? stored.PortNumber.Value.ToString() : "", Location = new Point(100, 40), Width = 80 };
                var message = new Label { Name = "Message", Location = new Point(10, 75), Size = new Size(300, 30), ForeColor = Color.DarkRed };
                var ok = new Button { Text = "OK", Location = new Point(150, 115) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 115) };
                ok.Click += (sender, e) =>
                {
                    ServerAddress.I entered = TryCreate(address.Text, port.Text);
                    if (entered == null)
                    {
                        message.Text = "Enter the server's name or IP address and a port from 1 to 65535 (or none).";
                        return;
                    }
                    Save(entered);
                    form.DialogResult = DialogResult.OK;
                };
                form.Controls.AddRange(new Control[] { addressLabel, address, portLabel, port, message, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.ShowDialog();
            }
        }

        /// <summary>
        /// The address as typed: null when the address is empty or not a valid address, or the
        /// port is not a number from 1 to 65535. An empty port means none.
        /// </summary>
        public static ServerAddress.I TryCreate(string iAddress, string iPort)
        {
            string address = iAddress.Trim();
            if (address.Length == 0)
            {
                return null;
            }
            int? port = null;
            if (iPort.Trim().Length > 0)
            {
                int portNumber;
                if (!int.TryParse(iPort.Trim(), out portNumber) || portNumber < 1 || portNumber > 65535)
                {
                    return null;
                }
                port = portNumber;
            }
            return ServerAddress.Create(address, port);
        }

        /// <summary>The stored address, or null when none was stored.</summary>
        public static ServerAddress.I Load()
        {
            string path = GetFilePath();
            if (!File.Exists(path))
            {
                return null;
            }
            string[] lines = File.ReadAllLines(path);
            return lines.Length > 0 ? TryCreate(lines[0], lines.Length > 1 ? lines[1] : "") : null;
        }

        public static void Save(ServerAddress.I iAddress)
        {
            File.WriteAllLines(GetFilePath(), new[] { iAddress.IPAddress, iAddress.PortNumber.HasValue ? iAddress.PortNumber.Value.ToString() : "" });
        }

        private static string GetFilePath()
        {
            return MELROZOApplicationDataFolderGetter.GetSeltevoAppDataFolderPath() + "LicenseServerAddress.txt";
        }
    }
}
