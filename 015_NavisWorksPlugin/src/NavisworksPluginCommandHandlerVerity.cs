/*
 * Handles the Verity ribbon commands. The host calls CanExecuteCommand to enable buttons,
 * ExecuteCommand when one is pressed and TryShowCommandHelp for help. Each path maps the command
 * name to a checking ID with GetIdFor and asks NavisworksPluginCommandManager whether it may run.
 * ExecuteCommand then passes the ID, an optional override action and PopLicenseMessage as a
 * refusal callback to the manager's Run. One flag, set by the first CanExecuteCommand, stops later
 * checks from showing licence dialogs. StartDialog lets MELROZOStarter enter the same execute path
 * without a button press.
 */
using System.Text;
using System.Windows.Forms;

using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Plugins;
using SelriLia;
using System;
using GateKeeper;
using Registrationstrings = ValneZa.Registrationstrings;

namespace NavisWorksPlugin
{
    // The id and developer here must match the lookup string in MELROZOStarter.StartApplication. Each
    // Command name below must also have a case in GetIdFor, PopDialogWithToolTip and
    // PopLicenseMessage, or CONTRACTS.Fail is hit.
    [PluginAttribute("NavisWorksPlugin.NavisworksPluginCommandHandlerVerity", "OBDALIX", DisplayName = ValneZa.Registrationstrings.ApplicationStrings.VerityApplicationName)]
    [StringsAttribute("LocalNames.txt")]
    [RibbonLayoutAttribute("NavisworksPluginGUI.xaml")]
    [RibbonTabAttribute("ID_VERITY_TAB")]

    [Command(ValneZa.Registrationstrings.ApplicationStrings.OpenVerity,
     LargeIcon = "Alrinor-Verity-Icon.png",
     ToolTip = "Opens the Verity Inspector console",
     CallCanExecute = CallCanExecute.Always, LoadForCanExecute = false)]

    [Command("c0_Concrete",
        LargeIcon = "Search.png",
        ToolTip = "The Verity Plugin will search through your selection and look for the first-level geometry node and then add that into Verity. In most file tree structures this will bring objects into Verity at the element level. In some nested geometry tree structures this may bring in assemblies of elements as one Verity item. If this happens, you can either use the explode button to go to the next level down in the tree or use the Add to Verity using Selected Node button to bring items in at node you have selected.",
        CallCanExecute = CallCanExecute.Always, LoadForCanExecute = false)]

    [Command("subc0_Concrete",
        LargeIcon = "Search.png",
        ToolTip = "The Verity Plugin will search through your selection and look for the first-level geometry node and then add that into Verity. In most file tree structures this will bring objects into Verity at the element level. In some nested geometry tree structures this may bring in assemblies of elements as one Verity item. If this happens, you can either use the explode button to go to the next level down in the tree or use the Add to Verity using Selected Node button to bring items in at node you have selected.",
        CallCanExecute = CallCanExecute.Always, LoadForCanExecute = false)]

    [Command("subc1_Concrete",
        LargeIcon = "Specific.png",
        ToolTip = "The Verity Plugin will add the selected items to Verity exactly as you've selected them. This button will not search the tree to find the default geometry node, allowing you to bring in parts of elements or groups of elements as a single item in Verity. However, be aware that if you select at the file level it will come in as a single object and if it is a very large model it may cause a crash during the Analyze command. ",
        CallCanExecute = CallCanExecute.Always, LoadForCanExecute = false)]
    [Command(ValneZa.Registrationstrings.ApplicationStrings.AlrinorLicenseServer,
    LargeIcon = "connect.png",
    ToolTip = "Change the address of the Alrinor License Server.",
    CallCanExecute = CallCanExecute.Always, LoadForCanExecute = false)]

    [Command("c2_Concrete",
    LargeIcon = "information.png",
    ToolTip = "Information about this instance of Verity",
    CallCanExecute = CallCanExecute.Always, LoadForCanExecute = false)]

    public class NavisworksPluginCommandHandlerVerity : CommandHandlerPlugin
    {
        // This is set to true by the first CanExecuteCommand and never reset. From then on, a
        // failed CanCommandBeCalled stays silent. Help requests still show the licence message
        // because TryShowCommandHelp calls PopLicenseMessage itself.
        bool mHasCanExecuteBeenCalledBefore = false;
        public NavisworksPluginCommandHandlerVerity()
        {
        }

        // The result is 0 on both paths, so the caller cannot tell a refused command from one that
        // ran.
        public override int ExecuteCommand(string name, params string[] parameters)
        {
            // This is checked before the manager's Run, which checks again after recording the ID.
            // On refusal nothing runs, and a licence message appears here only if
            // CanExecuteCommand has never been called.
            bool canCommandBeCalled = CanCommandBeCalled(name);
            if (canCommandBeCalled == false)
            {
                return 0;
            }

            RunCommandCorrespondingTo(name);

            return 0;
        }

        // The ID and the override are both derived from the same name, so a name mapped to
        // ExecuteMethod needs a non-null override from GetOverrideExecutionMethod.
        // PopLicenseMessage is passed as an Action<string> that the manager calls with the name
        // when it refuses the command.
        void RunCommandCorrespondingTo(string name)
        {
            HostPluginCheckingType.ID id = GetIdFor(name);
            Action overrideExecutionMethod = GetOverrideExecutionMethod(name);
            NavisworksPluginCommandManager.Run(name, id, overrideExecutionMethod, PopLicenseMessage);
        }

        // ExecuteMethod is returned only for the licence-server command; every other known name
        // maps to VerityCore. The manager treats every VerityCore command as one ID, so checks
        // recorded for one of them apply to all of them.
        SelriLia.HostPluginCheckingType.ID GetIdFor(string name)
        {
            SelriLia.HostPluginCheckingType.ID toReturn = SelriLia.HostPluginCheckingType.ID.NotApplicable;
            try
            {
                // The case labels are constants, so every name must equal one of them exactly,
                // including case; a near match falls into default.
                switch (name)
                {
                    case Registrationstrings.ApplicationStrings.OpenVerity:
                        toReturn = HostPluginCheckingType.ID.VerityCore;
                        break;
                    case Registrationstrings.SearchStrings.Concrete:
                        toReturn = HostPluginCheckingType.ID.VerityCore;
                        break;
                    case Registrationstrings.SubCategoryStrings.c0_Concrete:
                        toReturn = HostPluginCheckingType.ID.VerityCore;
                        break;
                    case Registrationstrings.SubCategoryStrings.c1_Concrete:
                        toReturn = HostPluginCheckingType.ID.VerityCore;
                        break;
                    case ValneZa.Registrationstrings.ApplicationStrings.AlrinorLicenseServer:
                        toReturn = HostPluginCheckingType.ID.ExecuteMethod;
                        break;
                    case Registrationstrings.AboutStrings.Concrete:
                        toReturn = HostPluginCheckingType.ID.VerityCore;
                        break;
                    // After Fail, toReturn is still NotApplicable, which the manager later refuses
                    // to run or check.
                    default:
                        CONTRACTS.Fail("unexpected value");
                        break;
                }
            }
            catch
            {
                // Any exception thrown inside the switch is caught here, and the name is treated
                // as NotApplicable with a warning.
                toReturn = HostPluginCheckingType.ID.NotApplicable;
                CONTRACTS.Warn("failed to create product.");
            }
            return toReturn;
        }

        // The bool in CommandState decides whether the host shows the button enabled.
        public override CommandState CanExecuteCommand(string name)
        {
            // The check runs before the flag is set, so only the very first call can still show a
            // licence message on failure.
            bool canCommandBeCalled = CanCommandBeCalled(name);
            mHasCanExecuteBeenCalledBefore = true;
            return new CommandState(canCommandBeCalled);
        }

        // This is shared by the execute, enable and help paths. It only returns the manager's
        // verdict; whether a message appears depends on mHasCanExecuteBeenCalledBefore.
        bool CanCommandBeCalled(string name)
        {
            bool canBeRun = false;
            SelriLia.HostPluginCheckingType.ID id = GetIdFor(name);
            canBeRun = NavisworksPluginCommandManager.CanBeRun(name, id);
            if (canBeRun == false)
            {
                if (mHasCanExecuteBeenCalledBefore == false)
                {
                    PopLicenseMessage(name);
                }
            }
            return canBeRun;
        }

        // Help text is shown only for a command that may run; otherwise the licence message is
        // shown. Both branches return true, so the host treats help as handled either way.
        public override bool TryShowCommandHelp(string name)
        {
            bool shouldShowHelp = CanCommandBeCalled(name);
            if (shouldShowHelp)
            {
                PopDialogWithToolTip(name);
            }
            else
            {
                PopLicenseMessage(name);
            }

            return true;
        }

        // The texts repeat the tooltips in the class attributes, so changing a tooltip means
        // editing both places.
        void PopDialogWithToolTip(string name)
        {
            StringBuilder sb = new StringBuilder();
            switch (name)
            {
                case Registrationstrings.ApplicationStrings.OpenVerity:
                    sb.AppendLine("Open Verity");
                    sb.AppendLine();
                    sb.AppendLine("Opens the Verity Inspector console");
                    break;
                case Registrationstrings.SearchStrings.Concrete:
                    sb.AppendLine("Add to Verity (Search Tree)");
                    sb.AppendLine();
                    sb.AppendLine("The Verity Plugin will search through your selection and look for the first-level geometry node and then add that into Verity. In most file tree structures this will bring objects into Verity at the element level. In some nested geometry tree structures this may bring in assemblies of elements as one Verity item. If this happens, you can either use the explode button to go to the next level down in the tree or use the Add to Verity using Selected Node button to bring items in at node you have selected.");
                    break;
                case Registrationstrings.SubCategoryStrings.c0_Concrete:
                    sb.AppendLine("Add to Verity (Search Tree)");
                    sb.AppendLine();
                    sb.AppendLine("The Verity Plugin will search through your selection and look for the first-level geometry node and then add that into Verity. In most file tree structures this will bring objects into Verity at the element level. In some nested geometry tree structures this may bring in assemblies of elements as one Verity item. If this happens, you can either use the explode button to go to the next level down in the tree or use the Add to Verity using Selected Node button to bring items in at node you have selected.");
                    break;
                case Registrationstrings.SubCategoryStrings.c1_Concrete:
                    sb.AppendLine("Add to Verity (Selected Node)");
                    sb.AppendLine();
                    sb.AppendLine("The Verity Plugin will add the selected items to Verity exactly as you've selected them. This button will not search the tree to find the default geometry node, allowing you to bring in parts of elements or groups of elements as a single item in Verity. However, be aware that if you select at the file level it will come in as a single object and if it is a very large model it may cause a crash during the Analyze command. ");
                    break;
                case ValneZa.Registrationstrings.ApplicationStrings.AlrinorLicenseServer:
                    sb.AppendLine("License Server");
                    sb.AppendLine();
                    sb.AppendLine("Change the address of the Alrinor License Server.");
                    break;
                case Registrationstrings.AboutStrings.Concrete:
                    sb.AppendLine("About");
                    sb.AppendLine();
                    sb.AppendLine("Information about this instance of Verity");
                    break;
                // On an unknown name sb stays empty, so the check below skips the message box if
                // Fail returns.
                default:
                    CONTRACTS.Fail("unexpected value");
                    break;
            }

            if (string.IsNullOrEmpty(sb.ToString()) == false)
            {
                // Using the host main window as owner keeps the box in front of that window.
                MessageBox.Show(Autodesk.Navisworks.Api.Application.Gui.MainWindow, sb.ToString());
            }
        }

        // Every known name shows the same Verity licence message. The switch only exists to reject
        // unknown names through Fail.
        void PopLicenseMessage(string name)
        {
            DllTryLoader loader = new DllTryLoader();
            string s = string.Empty;
            switch (name)
            {
                case Registrationstrings.ApplicationStrings.OpenVerity:
                    LicenseDialogs.ShowVerityLicenseMessage(Registrationstrings.ApplicationStrings.VerityApplicationName);
                    break;
                case Registrationstrings.SearchStrings.Concrete:
                    LicenseDialogs.ShowVerityLicenseMessage(Registrationstrings.ApplicationStrings.VerityApplicationName);
                    break;
                case Registrationstrings.SubCategoryStrings.c0_Concrete:
                    LicenseDialogs.ShowVerityLicenseMessage(Registrationstrings.ApplicationStrings.VerityApplicationName);
                    break;
                case Registrationstrings.SubCategoryStrings.c1_Concrete:
                    LicenseDialogs.ShowVerityLicenseMessage(Registrationstrings.ApplicationStrings.VerityApplicationName);
                    break;
                case ValneZa.Registrationstrings.ApplicationStrings.AlrinorLicenseServer:
                    LicenseDialogs.ShowVerityLicenseMessage(ValneZa.Registrationstrings.ApplicationStrings.VerityApplicationName);
                    break;
                case Registrationstrings.AboutStrings.Concrete:
                    LicenseDialogs.ShowVerityLicenseMessage(Registrationstrings.ApplicationStrings.VerityApplicationName);
                    break;
                default:
                    CONTRACTS.Fail("unexpected value");
                    break;
            }
        }

        // A null result is expected for every name except the licence-server command, because the
        // manager ignores this action for VerityCore and RomeoCore IDs.
        private static Action GetOverrideExecutionMethod(string name)
        {
            Action overrideExecutionMethod = null;

            switch (name)
            {
                case ValneZa.Registrationstrings.ApplicationStrings.AlrinorLicenseServer:
                    // The lambda only defers the dialog call; it runs when the manager executes
                    // the ExecuteMethod ID.
                    overrideExecutionMethod = () => { LicenseDialogs.ShowLeicaLicenseServerAddressDialog(); };
                    break;
            }

            return overrideExecutionMethod;
        }


        // Used by MELROZOStarter. It goes through the same licence check as a ribbon press, and the
        // string must be a name GetIdFor knows.
        internal void StartDialog(string iApplicationString)
        {
            // The ExecuteCommand result is dropped; it is 0 on every path.
            ExecuteCommand(iApplicationString);
        }
    }
}
