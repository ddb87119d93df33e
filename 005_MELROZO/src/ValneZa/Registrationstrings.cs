namespace ValneZa
{
    /// <summary>
    /// The names the product registers with the host: its application name and the command names of
    /// the host plug-in's buttons (each the id of the product's view model for that button).
    /// </summary>
    public static class Registrationstrings
    {
        public static class ApplicationStrings
        {
            public const string VerityApplicationName = "Verity";
            public const string OpenVerity = "OpenVerity";
            public const string OpenRithm = "OpenRithm";
            public const string AlrinorLicenseServer = "AlrinorLicenseServer";
        }

        /// <summary>Add to Verity (Search Tree).</summary>
        public static class SearchStrings
        {
            public const string Concrete = "c0_Concrete";
        }

        /// <summary>The items of the Add to Verity drop-down: search tree and selected node.</summary>
        public static class SubCategoryStrings
        {
            public const string c0_Concrete = "subc0_Concrete";
            public const string c1_Concrete = "subc1_Concrete";
        }

        public static class AboutStrings
        {
            public const string Concrete = "c2_Concrete";
        }
    }
}
