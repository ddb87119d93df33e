namespace SelriLia
{
    /// <summary>
    /// This namespace is responsible keeping my plugins available in one place.  think of this namespace as the constants for where to vend hoststuff for my plugins.
    /// </summary>
    public static class HostPluginCheckingType
    {
        ///<summary>The IDs for host plug ins, this tracks when we enter a new section of our program's life.</summary>
        public enum ID
        {
            /// <summary>
            /// Members take implicit values 0 to 3 in declaration order, so reordering changes
            /// their numbers anywhere they are stored or compared as integers.
            /// </summary>
            VerityCore,

            /// <summary>this is for when verity is checking out a license</summary>
            RomeoCore,

            /// <summary>loaded right away.  work around for floating licenses.</summary>
            None,

            /// <summary>when verity authenticates before any products</summary>
            Gatekeeper,

            /// <summary>a command that runs its own method without the product's licence gate</summary>
            ExecuteMethod,

            /// <summary>a command with no checking type</summary>
            NotApplicable
        }
    }
}
