/*
 * Declares the host's binder factory, with one method per kind of data source. Each method takes
 * that source's signature and returns a host binder. Base forwards each public call to an abstract
 * v-method, which the host overrides.
 */
namespace ValneZa.HostElementImporter
{
    /// <summary>The host's maker of binders, one per kind of data source.</summary>
    public static partial class Factory
    {
        public interface IRO
        {
            Binding.HostApp.I CreateLeicaScan(Binding.DataSource.LeicaSignature.I iCreator);

            Binding.HostApp.I CreateRecapScan(Binding.DataSource.RecapSignature.I iCreator);
        }

        public interface I : IRO
        {
        }

        public abstract class Base : I
        {
            public Binding.HostApp.I CreateLeicaScan(Binding.DataSource.LeicaSignature.I iCreator)
            {
                return vCreateLeicaScan(iCreator);
            }

            public Binding.HostApp.I CreateRecapScan(Binding.DataSource.RecapSignature.I iCreator)
            {
                return vCreateRecapScan(iCreator);
            }

            protected abstract Binding.HostApp.I vCreateLeicaScan(Binding.DataSource.LeicaSignature.I creator);

            protected abstract Binding.HostApp.I vCreateRecapScan(Binding.DataSource.RecapSignature.I creator);
        }
    }
}
