/*
 * Opens the Verity or Rithm dialog of the Verity ribbon handler from outside the ribbon.
 * StartApplication looks up the registered handler plugin, loads it, casts it and calls
 * StartDialog with a dialog name chosen from the first parameter. It returns 0 when StartDialog
 * was reached and 1 when the plugin cannot be found, loaded or cast. The two Get…Action methods
 * wrap that call in deferred Func<bool> delegates that turn status 0 into true.
 */
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Plugins;
using SelriLia;
using ValneZa;
using GateKeeper;
using NavisWorksServices.SharedCode;
using System;
using System.Linq;

namespace NavisWorksPlugin
{
    public class MELROZOStarter
    {
        /// <summary>
        /// parameters must not be null, because Count() on a null array throws; an empty array
        /// falls back to OpenVerity.
        /// </summary>
        public static int StartApplication(string[] parameters)
        {
            int status;


            // A null record means no plugin is registered under this id, and the method returns 1
            // without loading anything.
            var pluginRecord = Autodesk.Navisworks.Api.Application.Plugins.FindPlugin("NavisWorksPlugin.NavisworksPluginCommandHandlerVerity.OBDALIX");
            if (pluginRecord == null)
            {
                status = 1;
            }
            else
            {

                var plugin = pluginRecord.LoadPlugin();
                if (plugin == null)
                {
                    status = 1;
                }
                else
                {
                    // as yields null when the loaded plugin is some other type, which is treated
                    // as the same failure.
                    var navisworksPlugin = plugin as NavisworksPluginCommandHandlerVerity;
                    if (navisworksPlugin == null)
                    {
                        status = 1;
                    }
                    else
                    {
                        if (parameters.Count() > 0)
                        {
                            // This is a case-insensitive substring test. A first parameter
                            // "MyRithm" becomes "myrithm", which contains "rithm", so OpenRithm
                            // opens; any other text, including an empty string, opens OpenVerity.
                            // A null first element throws in ToLower.
                            if (parameters[0].ToLower().Contains("rithm"))
                            {
                                navisworksPlugin.StartDialog("OpenRithm");
                            }
                            else
                            {
                                navisworksPlugin.StartDialog("OpenVerity");
                            }
                        }
                        else
                        {
                            navisworksPlugin.StartDialog("OpenVerity");
                        }
                        // 0 only means StartDialog was called; the handler can still refuse the
                        // command after its licence check and return without opening anything.
                        status = 0;
                    }
                }
            }
           
            return status;
        }

        /// <summary>
        /// Nothing runs until the returned delegate is invoked, and each invocation repeats the
        /// whole plugin lookup; any nonzero status becomes false.
        /// </summary>
        public static Func<bool> GetOpenVerityAction()
        {
            return () => {
                string[] parameters = new string[1] { Registrationstrings.ApplicationStrings.OpenVerity };
                int status = MELROZOStarter.StartApplication(parameters);
                if (status == 0) { return true; } else { return false; }
            };
        }

        public static Func<bool> GetOpenRithmAction()
        {
            return () => {
                string[] parameters = new string[1] { Registrationstrings.ApplicationStrings.OpenRithm };
                int status = MELROZOStarter.StartApplication(parameters);
                if (status == 0) { return true; } else { return false; }
            };
        }

    }
}
