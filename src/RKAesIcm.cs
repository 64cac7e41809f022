namespace DalveTo
{
    using System.Security.Cryptography;

    /// <summary>AES-256 im Counter Mode (ICM), wie ihn der RKSV Umsatzzähler verwendet.</summary>
    public static class RKAesIcm
    {
        /// <summary>Neuen zufälligen 256 Bit AES Schlüssel erzeugen.</summary>
        public static byte[] GenerateKey()
        {
            return RandomNumberGenerator.GetBytes(32);
        }

        /// <summary>Bis zu 16 Byte mit AES-ICM ver- bzw. entschlüsseln: XOR mit AES(Schlüssel, IV), dem ersten Zählerblock.</summary>
        public static byte[] Encrypt(byte[] key, byte[] iv, byte[] data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] keyStream = aes.EncryptEcb(iv, PaddingMode.None);
                byte[] result = new byte[data.Length];
                for (int i = 0; i < data.Length; i++)
                    result[i] = (byte)(data[i] ^ keyStream[i]);
                return result;
            }
        }
    }
}
