namespace ValneZa.HostElementImporter
{
    /// <summary>An importer of one kind of scan data (registered with Manager): makes its binder through the host's factory.</summary>
    public abstract class Base
    {
        public Binding.HostApp.I CreateBinder(Factory.IRO iFactory)
        {
            return vCreateBinder(iFactory);
        }

        protected abstract Binding.HostApp.I vCreateBinder(Factory.IRO iFactory);
    }
}
