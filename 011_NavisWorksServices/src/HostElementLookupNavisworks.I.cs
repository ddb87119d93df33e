namespace NavisWorksServices
{
    public static partial class HostElementLookupNavisworks
    {
        /// <summary>
        /// Joins IRO with the general lookup interface and adds no members.
        /// </summary>
        public interface I : IRO, ValneZa.HostElementLookup.I
        {
        }

        public static partial class HostElementInfoNavisworks
        {
            public interface I : IRO, ValneZa.HostElementLookup.HostElementInfo.I
            {
            }

            public static partial class Builder
            {
                /// <summary>
                /// Adds no members to the general builder interface.
                /// </summary>
                public interface I : ValneZa.HostElementLookup.HostElementInfo.Builder.I
                {
                }
            }
        }
    }
}
