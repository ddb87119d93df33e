namespace ValneZa.HostElementImporter.Binding.HostApp
{
    /// <summary>A binder of the host application: turns host objects of one source format into elements (marker).</summary>
    public interface IRO
    {
    }

    public interface I : IRO
    {
    }
}
