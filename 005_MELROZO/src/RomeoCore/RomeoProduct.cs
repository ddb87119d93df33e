using System.Collections.Generic;
using SelriLia;
using ValneZa;
using VerityCore.Licensing;

namespace RomeoCore
{
    /// <summary>The Romeo product: its licence gate; the host plug-in registers no Romeo command.</summary>
    public class RomeoProduct : Product.Base
    {
        private const string ROMEO_APPLICATION_NAME = "Romeo";

        private static RomeoProduct sSingletonInstance;

        public static Product.I SingletonInstance => sSingletonInstance ??= new RomeoProduct();

        /// <summary>Hands out the product (the singleton when ioProduct is null) with the running application controller bound to it.</summary>
        public static void CreateOrGetApplicationControllerSingleton(ref Product.I ioProduct, bool iIsScripterActive, ValneZa.HostPluginQueries.IRO iHostPluginQueries, bool iIsClassGeneratorActive)
        {
            BindApplicationController(ref ioProduct, () => SingletonInstance, iHostPluginQueries);
        }

        protected override bool vIsHostApplicationEnabled(ApplicationController.HostApplication iHostApplication, bool iShowMessages)
        {
            return LicenseInfoVerity.CreateRomeo(ROMEO_APPLICATION_NAME).IsLicenseValid(null, iShowMessages);
        }

        protected override IDictionary<string, HostToolbarButtonViewModel.I> vGetHostViewModels()
        {
            return new Dictionary<string, HostToolbarButtonViewModel.I>();
        }

        protected override string vGetApplicationName()
        {
            return ROMEO_APPLICATION_NAME;
        }
    }
}
