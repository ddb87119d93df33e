/*
 * Declares the empty interface IRO nested in the internal static class Session.
 */
namespace LeicaBridge
{
    internal static partial class Session
    {
        public interface IRO
        {
        }
    }
}
