using System.Collections.Generic;

namespace ValneZa
{
    /// <summary>The running product (application state the core hands around).</summary>
    public static partial class Product
    {
        public interface IRO
        {
            /// <summary>The product-level licence gate for a host application.</summary>
            bool IsHostApplicationEnabled(ApplicationController.HostApplication iHostApplication, bool iShowMessages);
        }

        public interface I : IRO
        {
            /// <summary>One host button view model per command, by command name.</summary>
            IDictionary<string, SelriLia.HostToolbarButtonViewModel.I> GetHostViewModels();

            void AddHostDocument(IHostDocument iHostDocument);

            IC3DDocument GetActiveDocument();

            string GetApplicationName();

            SoftwareVersionManager.IRO GetSoftwareVersionManager();

            string GetBuildIdString();
        }
    }
}
