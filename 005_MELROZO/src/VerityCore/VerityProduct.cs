using System;
using System.Collections.Generic;
using System.Text;
using GateKeeper;
using SelriLia;
using ValneZa;
using VerityCore.Licensing;
using static MELROZO.SharedCode.LicenseInfo;

namespace VerityCore
{
    /// <summary>
    /// The Verity product in Navisworks: the commands of the host plug-in's buttons (Open Verity, Add
    /// to Verity, the licence server, About) and its licence gate, the Verity licence with the
    /// Navisworks integration feature.
    /// </summary>
    public class VerityProduct : Product.Base
    {
        /// <summary>The phone-home callers' configuration file, in the application-data folder.</summary>
        private const string PHONE_HOME_CONFIGURATION_FILE = "PhoneHomeConfiguration.xml";

        private static VerityProduct sSingletonInstance;

        private readonly LicenseInfoVerity.I mLicenseInfo;
        private Dictionary<string, HostToolbarButtonViewModel.I> mHostViewModels;

        private VerityProduct()
        {
            mLicenseInfo = LicenseInfoVerity.CreateVerity(Registrationstrings.ApplicationStrings.VerityApplicationName);
        }

        public static Product.I SingletonInstance => sSingletonInstance ??= new VerityProduct();

        /// <summary>
        /// Hands out the product (the singleton when ioProduct is null) with the running application
        /// controller bound to it. When the controller is made anew, the product's services start:
        /// the licence flags, phone home, the script commands.
        /// </summary>
        public static void CreateOrGetApplicationControllerSingleton(ref Product.I ioProduct, bool iIsScripterActive, ValneZa.HostPluginQueries.IRO iHostPluginQueries, bool iIsClassGeneratorActive)
        {
            if (BindApplicationController(ref ioProduct, () => SingletonInstance, iHostPluginQueries))
            {
                (ioProduct as VerityProduct)?.StartServices(iIsScripterActive, iIsClassGeneratorActive);
            }
        }

        private void StartServices(bool iIsScripterActive, bool iIsClassGeneratorActive)
        {
            // The features as the key has them (an internal user may set the runtime options) become
            // the licence's overrides, which its checks read the dates from.
            bool? turnContractsOn = null;
            bool? turnContractWarningsOn = null;
            bool exposeInternalStuff = false;
            bool allowControlLogging = false;
            Dictionary<Feature, Feature.Info.I> features;
            mLicenseInfo.DecideLicenseFlagsAndShowDialogIfInternal(iIsClassGeneratorActive, iIsScripterActive, new List<Feature> { Feature.VerityForNavisworks },
                                                                   ref turnContractsOn, ref turnContractWarningsOn, ref exposeInternalStuff, ref allowControlLogging, out features);
            mLicenseInfo.SetIsEnabledOverrides(features);
            if (turnContractsOn.HasValue)
            {
                CONTRACTS.SetIsOn(turnContractsOn.Value);
            }
            if (turnContractWarningsOn.HasValue)
            {
                CONTRACTS.SetWarningsOn(turnContractWarningsOn.Value);
            }

            new PhoneHomeCallerManager().PhoneHome(mLicenseInfo.GetPhoneHomeInfo(), MELROZOApplicationDataFolderGetter.GetSeltevoAppDataFolderPath() + PHONE_HOME_CONFIGURATION_FILE, this);
            NavisWorksServices.ScriptCommands.Initialize();
        }

        /// <summary>The Verity licence (core, maintenance, product) with the host's integration feature.</summary>
        protected override bool vIsHostApplicationEnabled(ApplicationController.HostApplication iHostApplication, bool iShowMessages)
        {
            return mLicenseInfo.IsLicenseValid(new List<Feature> { Feature.VerityForNavisworks }, iShowMessages);
        }

        protected override string vGetApplicationName()
        {
            return Registrationstrings.ApplicationStrings.VerityApplicationName;
        }

        /// <summary>One view model per host command, by the command's name.</summary>
        protected override IDictionary<string, HostToolbarButtonViewModel.I> vGetHostViewModels()
        {
            if (mHostViewModels == null)
            {
                mHostViewModels = new Dictionary<string, HostToolbarButtonViewModel.I>();
                AddHostViewModel(Registrationstrings.ApplicationStrings.OpenVerity, "Open Verity", HostPluginCheckingType.ID.VerityCore, true, OpenVerity);
                AddHostViewModel(Registrationstrings.SearchStrings.Concrete, "Add to Verity (Search Tree)", HostPluginCheckingType.ID.VerityCore, true, () => AddSelectionToVerity(true));
                AddHostViewModel(Registrationstrings.SubCategoryStrings.c0_Concrete, "Add to Verity (Search Tree)", HostPluginCheckingType.ID.VerityCore, true, () => AddSelectionToVerity(true));
                AddHostViewModel(Registrationstrings.SubCategoryStrings.c1_Concrete, "Add to Verity (Selected Node)", HostPluginCheckingType.ID.VerityCore, true, () => AddSelectionToVerity(false));
                AddHostViewModel(Registrationstrings.ApplicationStrings.AlrinorLicenseServer, "License Server", HostPluginCheckingType.ID.ExecuteMethod, false, LicenseDialogs.ShowLeicaLicenseServerAddressDialog);
                AddHostViewModel(Registrationstrings.AboutStrings.Concrete, "About", HostPluginCheckingType.ID.VerityCore, false, ShowAbout);
            }
            return mHostViewModels;
        }

        private void AddHostViewModel(string iCommandName, string iDisplayName, HostPluginCheckingType.ID iCheckingType, bool iShouldLoadHostDocument, Action iExecute)
        {
            ExecutableItem.I viewModel = ExecutableItem.Create(ControlInfo.Create(iCommandName, iDisplayName, null), iExecute);
            mHostViewModels.Add(iCommandName, HostToolbarButtonViewModel.Create(viewModel, GetApplicationName(), null, null, iCheckingType, null, iShouldLoadHostDocument));
        }

        private void OpenVerity()
        {
            ApplicationController.SingletonInstance.ShowView();
        }

        /// <summary>
        /// The host document's selection becomes Verity items, listed in the console. Search tree: each
        /// selected node is fixed by the original Verity rules (to its first-level geometry node);
        /// else the nodes are taken as selected.
        /// </summary>
        private void AddSelectionToVerity(bool iSearchTree)
        {
            IList<IHostElement> selection = GetDocument().GetHostDocument().GetSelection(iSearchTree, null, false, null);
            GetDocument().AddItems(selection);
            ApplicationController.SingletonInstance.ShowView();
        }

        private void ShowAbout()
        {
            var text = new StringBuilder();
            text.AppendLine(GetApplicationName());
            text.AppendLine("Version " + GetSoftwareVersionManager().GetApplicationVersionTag());
            text.AppendLine("Build " + GetBuildIdString());
            text.Append(mLicenseInfo.GetExpirationDate().Trim());
            ApplicationController.SingletonInstance.DisplayMessage(text.ToString());
        }
    }
}
