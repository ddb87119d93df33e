using System;
using System.Text;

namespace ValneZa
{
    /// <summary>The IFC form of a GUID: its 128 bits as 22 characters of 6 bits (the first holds 2) in the IFC alphabet.</summary>
    public static class GuidConverter
    {
        private const string IFC_ALPHABET = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        public static string GuidToIfcId(string iGuid)
        {
            string hex = new Guid(iGuid).ToString("N");
            var ifcId = new StringBuilder(22);
            // 132 bits: four leading zero bits, then the 32 hex digits in the order they are written.
            for (int bit = 0; bit < 132; bit += 6)
            {
                int value = 0;
                for (int b = bit; b < bit + 6; b++)
                {
                    int digitBit = b - 4;
                    int set = digitBit < 0 ? 0 : (Convert.ToInt32(hex[digitBit / 4].ToString(), 16) >> (3 - digitBit % 4)) & 1;
                    value = (value << 1) | set;
                }
                ifcId.Append(IFC_ALPHABET[value]);
            }
            return ifcId.ToString();
        }
    }
}
