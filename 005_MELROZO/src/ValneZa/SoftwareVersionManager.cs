/*
 * Declares the read-only view of version information, a single version tag.
 */
namespace ValneZa
{
    /// <summary>The product's version information.</summary>
    public static partial class SoftwareVersionManager
    {
        public interface IRO
        {
            string GetApplicationVersionTag();
        }
    }
}
