namespace ValneZa
{
    /// <summary>Told about host objects that should have become elements and could not.</summary>
    public static partial class InvalidHostElementHandler
    {
        public interface I
        {
            void ReportInvalidHostElement(string iName);
        }
    }
}
