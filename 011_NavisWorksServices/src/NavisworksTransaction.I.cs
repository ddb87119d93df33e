/*
 * Declares the Navisworks transaction contract, adding no members to HostTransaction.I.
 */
using ValneZa;

namespace NavisWorksServices
{
    public static partial class NavisworksTransaction
    {
        public interface I : HostTransaction.I
        {
        }
    }
}
