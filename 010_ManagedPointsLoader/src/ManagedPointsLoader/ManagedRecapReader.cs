namespace ManagedPointsLoader
{
    /// <summary>
    /// Declares no members, holds no native pointer and is not disposable.
    /// </summary>
    public class ManagedRecapReader
    {
    }
}
