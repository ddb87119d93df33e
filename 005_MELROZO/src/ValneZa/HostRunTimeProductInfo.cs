namespace ValneZa
{
    /// <summary>The host program that runs the product (its product name).</summary>
    public static partial class HostRunTimeProductInfo
    {
        /// <summary>Nothing in this build reads the name back: the object keeps it.</summary>
        public interface I
        {
        }

        public static I Create(string iProductName)
        {
            return new Concrete(iProductName);
        }

        private class Concrete : I
        {
            private readonly string mProductName;

            public Concrete(string iProductName)
            {
                mProductName = iProductName;
            }
        }
    }
}
