namespace ValneZa
{
    /// <summary>The host program that runs the product (its product name).</summary>
    public static partial class HostRunTimeProductInfo
    {
        public interface I
        {
            string GetProductName();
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

            public string GetProductName()
            {
                return mProductName;
            }
        }
    }
}
