namespace ValneZa
{
    /// <summary>An element of the product that stands for a host model element.</summary>
    public static partial class MELROZOModelElement
    {
        public interface I
        {
            IHostModelElement HostObject { get; }
        }
    }
}
