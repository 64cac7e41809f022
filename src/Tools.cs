/*
 * Builds the text pieces of a receipt and converts between encodings, as static methods with no
 * shared state. The counter becomes 8 big-endian bytes that go to RKAesIcm.Encrypt with an IV
 * derived from a hash. The Base64URL helpers swap two characters and drop or restore '=' padding,
 * and the stream helpers move text as UTF-8.
 */
namespace DalveTo
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    public static class Tools
    {
        /// <summary>Belegzeitpunkt im RKSV Format yyyy-MM-ddTHH:mm:ss</summary>
        public static string GetFormatedDateStr(DateTime datum)
        {
            // The quoted 'T' is a literal, and the invariant culture keeps ':' as the separator;
            // HH is 24-hour and no zone or fraction is written, so 13 Dec 2026 10:00 gives
            // 2026-12-13T10:00:00.
            return datum.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>Umsatzzähler (8 Byte big-endian) mit AES-256-ICM verschlüsseln; IV = erste 16 Byte von SHA-256(KassenID + BelegNummer).</summary>
        public static string EncryptUmsatzZaehlerBase64(long UmsatzZaehler, short KassenID, string BelegNummer, string base64AESKey)
        {
            // KassenID 1 with BelegNummer "17" hashes the text "117".
            byte[] iv = SHA256.HashData(Encoding.UTF8.GetBytes(KassenID.ToString() + BelegNummer)).Take(16).ToArray();
            byte[] zaehler = BitConverter.GetBytes(UmsatzZaehler);
            // BitConverter follows the machine's byte order, so little-endian hosts reverse the
            // bytes; 1250 becomes 00 00 00 00 00 00 04 E2.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(zaehler);
            // Eight output bytes give 12 Base64 characters ending in one '='.
            return Convert.ToBase64String(RKAesIcm.Encrypt(Convert.FromBase64String(base64AESKey), iv, zaehler));
        }

        /// <summary>Verkettungswert: die ersten 8 Byte von SHA-256 über den Text, Base64 codiert.</summary>
        public static string GetVerkettungswertBase64(string text)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(text)).Take(8).ToArray());
        }

        public static string ToBase64URL(string text)
        {
            return ToBase64URL(Encoding.UTF8.GetBytes(text));
        }

        public static string ToBase64URL(byte[] data)
        {
            // Bytes FB FF 3E give "+/8+" and then "-_8-".
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static string FromBase64URL(string base64Url)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(Base64URLToBase64(base64Url)));
        }

        public static string Base64URLToBase64(string base64Url)
        {
            string base64 = base64Url.Replace('-', '+').Replace('_', '/');
            // Adds (4 - length % 4) % 4 '=' signs: 22 characters get 2, and 24 get none.
            return base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
        }

        public static string StreamToString(Stream stream)
        {
            // The reader honors a byte order mark and leaves the stream open for the caller.
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
                return reader.ReadToEnd();
        }

        /// <summary>NUL Zeichen am Ende, etwa aus einem festen Empfangspuffer, werden entfernt.</summary>
        public static Stream StringToStream(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text.TrimEnd('\0')));
        }
    }
}
