/*
 * Nests an empty IRO interface extending ValneZa's host-app binding IRO.
 */
namespace NavisWorksServices
{
    internal static partial class HostElementImporterBindingToNavisworks
    {
        public interface IRO : ValneZa.HostElementImporter.Binding.HostApp.IRO
        {
        }
    }
}
