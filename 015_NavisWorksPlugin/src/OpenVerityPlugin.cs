using Autodesk.Navisworks.Api.Plugins;

namespace NavisWorksPlugin
{
    /// <summary>
    /// Add-in with no UI location, reachable only by its plugin id. It forwards its parameters to
    /// MELROZOStarter.
    /// </summary>
    [Plugin("NavisWorksPlugin.OpenVerity", "OBDALIX")]
    [AddInPlugin(AddInLocation.None)]
    public class OpenVerityPlugin : AddInPlugin
    {

        /// <summary>
        /// Returns 1 when the command handler cannot be found or loaded, otherwise 0.
        /// </summary>
        public override int Execute(params string[] parameters)
        {
            return MELROZOStarter.StartApplication(parameters);
        }
    }
}
