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

        /// <summary>Daten mit AES-ICM ver- bzw. entschlüsseln; der Zähler beginnt mit dem 16 Byte IV.</summary>
        public static byte[] Encrypt(byte[] key, byte[] iv, byte[] data)
        {
            byte[] counter = (byte[])iv.Clone();
            byte[] result = new byte[data.Length];
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                for (int offset = 0; offset < data.Length; offset += 16)
                {
                    byte[] keyStream = aes.EncryptEcb(counter, PaddingMode.None);
                    for (int i = 0; i < 16 && offset + i < data.Length; i++)
                        result[offset + i] = (byte)(data[offset + i] ^ keyStream[i]);
                    for (int i = 15; i >= 0 && ++counter[i] == 0; i--) { }
                }
            }
            return result;
        }
    }
}
