namespace ValneZa
{
    /// <summary>
    /// A part that sends the licence's phone-home data on (a bridge's DllMain registers one with
    /// PhoneHomeCallerManager).
    /// </summary>
    public static class PhoneHomeCaller
    {
        public interface I
        {
            void PhoneHome(SelriLia.PhoneHomeData.I iLicenseInfo, string iConfigurationFilePath, Product.I iProduct);
        }
    }
}
