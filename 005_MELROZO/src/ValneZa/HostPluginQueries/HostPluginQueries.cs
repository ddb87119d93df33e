namespace ValneZa.HostPluginQueries
{
    /// <summary>What the product asks the host plug-in: the host's current document.</summary>
    public interface IRO
    {
        IHostDocument GetHostDocument();
    }

    public interface I : IRO
    {
    }

    public abstract class Base : I
    {
        public IHostDocument GetHostDocument()
        {
            return vGetHostDocument();
        }

        protected abstract IHostDocument vGetHostDocument();
    }
}
