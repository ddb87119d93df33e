namespace ValneZa
{
    /// <summary>The application's controller: views, messages and the product's shared state.</summary>
    public partial class ApplicationController
    {
        /// <summary>The host applications the product runs in.</summary>
        public enum HostApplication
        {
            Navisworks,
        }
    }
}
