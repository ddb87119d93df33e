/*
 * Offers internal users a small modal dialog for runtime switches that apply to this session. Four
 * named check boxes are seeded from the ref arguments. Only an OK result writes the checked state
 * back, as plain true or false for each box.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ValneZa
{
    public static class ApplicationRuntimeOptions
    {
        /// <summary>
        /// These strings are both the visible labels and the keys used to read the boxes back, so
        /// one edit changes both.
        /// </summary>
        private const string ContractsOn = "Contracts on";
        private const string ContractWarningsOn = "Contract warnings on";
        private const string ExposeInternalStuff = "Expose internal stuff";
        private const string AllowControlLogging = "Allow control logging";

        /// <summary>
        /// Asks an internal user (ioExposeInternalStuff already true) which runtime options to use this
        /// session; anyone else is not asked and nothing changes. OK writes every box back; Cancel
        /// or closing keeps the values given. The licence features (ioNameVsValue) stay as the key
        /// gave them: the dialog switches none on.
        /// </summary>
        public static void ShowDialogToAskInternalUser(ref bool? ioTurnContractsOn,
                                                       ref bool? ioTurnContractWarningsOn,
                                                       ref bool ioExposeInternalStuff,
                                                       ref bool ioAllowControlLogging,
                                                       ref Dictionary<string, bool> ioNameVsValue)
        {
            // ioExposeInternalStuff doubles as the gate: when it is false the method returns
            // before building any form, leaving all arguments untouched.
            if (!ioExposeInternalStuff)
            {
                return;
            }

            // The using block disposes the form and its controls once the dialog returns.
            using (var form = new Form { Text = "Internal options", FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(300, 150) })
            {
                var options = new CheckedListBox { Name = "Options", CheckOnClick = true, Location = new System.Drawing.Point(10, 10), Size = new Size(280, 90) };
                // A null nullable counts as unchecked because only true ticks the box; after OK it
                // becomes a plain true or false.
                options.Items.Add(ContractsOn, ioTurnContractsOn == true);
                options.Items.Add(ContractWarningsOn, ioTurnContractWarningsOn == true);
                // This box always starts ticked because the gate above passed; unticking it and
                // pressing OK turns the option off for later calls.
                options.Items.Add(ExposeInternalStuff, ioExposeInternalStuff);
                options.Items.Add(AllowControlLogging, ioAllowControlLogging);
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(130, 112) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(215, 112) };
                form.Controls.AddRange(new Control[] { options, ok, cancel });
                // Enter presses OK and Esc presses Cancel.
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                if (form.ShowDialog() == DialogResult.OK)
                {
                    // Reading CheckedItems into a set of labels means the order of the items does
                    // not matter.
                    HashSet<string> checkedNames = new HashSet<string>(options.CheckedItems.Cast<string>());
                    ioTurnContractsOn = checkedNames.Contains(ContractsOn);
                    ioTurnContractWarningsOn = checkedNames.Contains(ContractWarningsOn);
                    ioExposeInternalStuff = checkedNames.Contains(ExposeInternalStuff);
                    ioAllowControlLogging = checkedNames.Contains(AllowControlLogging);
                }
            }
        }
    }
}
