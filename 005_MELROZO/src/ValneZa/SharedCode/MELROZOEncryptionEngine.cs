using System;
using System.Text;
using SelriLia;

namespace ValneZa.SharedCode
{
    /// <summary>Encoders for messages written to logs.</summary>
    public static partial class MELROZOEncryptionEngine
    {
        /// <summary>
        /// Scrambles a contract message: UTF-8 bytes, neighbours swapped once per sweep (from an
        /// offset that moves with each sweep), each byte mixed with its position, then hex (or
        /// Base64) text.
        /// </summary>
        public static class Simple
        {
            private class Concrete : CONTRACTS.Encrypter.IRO
            {
                public string EncryptMessage(string input, bool isMessageHex, int numSweeps)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(input);
                    for (int sweep = 0; sweep < numSweeps; sweep++)
                    {
                        for (int i = sweep % 2; i + 1 < bytes.Length; i += 2)
                        {
                            byte swapped = bytes[i];
                            bytes[i] = bytes[i + 1];
                            bytes[i + 1] = swapped;
                        }
                    }
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        bytes[i] ^= (byte)(0xA5 + 31 * i);
                    }
                    return isMessageHex ? BitConverter.ToString(bytes).Replace("-", string.Empty) : Convert.ToBase64String(bytes);
                }
            }

            public static CONTRACTS.Encrypter.IRO Create()
            {
                return new Concrete();
            }
        }
    }
}
