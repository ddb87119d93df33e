/*
 * Reads one registry value by full key path and value name. It returns null when the key or value
 * is absent, and also reports that null through CONTRACTS.Fail when CONTRACTS.ON is set.
 */
namespace SelriLia
{
    using Microsoft.Win32;

    public static class RegistryTools
    {
        public static object GetRegistryValue(string iRegistryKeyName, string iRegistryValueName)
        {
            object defaultValue = null;
            object val = Registry.GetValue(iRegistryKeyName, iRegistryValueName, defaultValue);
            if (CONTRACTS.ON && val == null)
            {
                CONTRACTS.Fail("Failed to retrieve registry value.");
            }
            return val;

        }
    }
}
