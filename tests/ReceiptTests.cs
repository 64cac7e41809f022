// Jobs that need no card, server or API: AES key, checksum, receipt data, QR text, failure marker.
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DalveTo;
using Xunit;

public class ReceiptTests
{
    /// <summary>
    /// A fixed key keeps the checksum and the expected receipt text the same on every run.
    /// </summary>
    private const string Key = "AAECAwQFBgcICQoLDA0ODxAREhMUFRYXGBkaGxwdHh8=";
    private static readonly DateTime Zeit = new DateTime(2026, 12, 13, 10, 0, 0);

    private readonly IUtils utils = new Utils();
    private readonly ISign sign = new Sign();

    [Fact]
    public void AesKeyIs32RandomBytes()
    {
        string key = utils.GetAESSchluesselBase64Encoded();
        Assert.Equal(32, Convert.FromBase64String(key).Length);
        // Two keys from separate calls must differ, since each is drawn at random.
        Assert.NotEqual(key, utils.GetAESSchluesselBase64Encoded());
    }

    [Fact]
    public void ChecksumOfFixedKey()
    {
        Assert.Equal("kF8o", utils.GetAESSchluesselPruefsumme(Key));
    }

    [Fact]
    public void ReceiptDataHoldsEncryptedCounterAndChainingValue()
    {
        // Fixing the culture keeps the expected text independent of the machine; the amounts still
        // appear with a comma and two decimals, so 1234.5 gives 1234,50.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.True(sign.BelegdatenAufbereiten("", 1, Key, "ABC123", "17", Zeit, 1234.5, 3.2, 0, 0, 0, "1250", "Vorbeleg"));
        string daten = sign.GetAufbereiteteBelegDaten();
        // Split on '_', index 0 is empty, 2 is the KassenID, 3 the receipt number, 4 the time, 5
        // to 9 the amounts, 10 the encrypted counter, 11 the serial and 12 the chaining value.
        Assert.Equal("_R1-AT1_1_17_2026-12-13T10:00:00_1234,50_3,20_0,00_0,00_0,00_z2pAif8m3a4=_ABC123_O6eXcIZqECc=", daten);

        // AES-256-ICM: the key stream is AES of the IV, SHA-256("1" + "17") cut to 16 bytes.
        using Aes aes = Aes.Create();
        aes.Key = Convert.FromBase64String(Key);
        byte[] keyStream = aes.EncryptEcb(SHA256.HashData(Encoding.UTF8.GetBytes("117")).Take(16).ToArray(), PaddingMode.None);
        // XOR with the same key stream undoes the encryption and leaves the counter's 8 big-endian
        // bytes.
        byte[] zaehler = Convert.FromBase64String(daten.Split('_')[10]).Select((b, i) => (byte)(b ^ keyStream[i])).ToArray();
        Assert.Equal(1250, BinaryPrimitives.ReadInt64BigEndian(zaehler));
    }

    [Fact]
    public void ReceiptDataForBuchungsartAndWithoutSerial()
    {
        Assert.True(sign.BelegdatenAufbereiten("STO", 1, Key, "ABC123", "18", Zeit, 0, 0, 0, 0, 0, "1250", "Vorbeleg"));
        // With a Buchungsart given, field 10 holds U1RP in place of the encrypted counter 1250.
        Assert.Equal("U1RP", sign.GetAufbereiteteBelegDaten().Split('_')[10]);

        // A blank serial makes preparation fail, leaves the prepared data empty and puts the
        // reason into LastError.
        Assert.False(sign.BelegdatenAufbereiten("", 1, Key, " ", "19", Zeit, 0, 0, 0, 0, 0, "1250", "Vorbeleg"));
        Assert.Equal("", sign.GetAufbereiteteBelegDaten());
        Assert.Contains("Seriennummer der SEE", sign.LastError());
    }

    [Fact]
    public void QrTextFromJws()
    {
        // Payload "_R1-AT1_1_17", signature bytes FB FF 3E (Base64URL "-_8-").
        Assert.Equal("_R1-AT1_1_17_+/8+", utils.GetMaschinenLesbarenCodeFromJWSKompakt("eyJhbGciOiJFUzI1NiJ9.X1IxLUFUMV8xXzE3.-_8-"));
        // A value with only two dot-separated parts gives an empty string.
        Assert.Equal("", utils.GetMaschinenLesbarenCodeFromJWSKompakt("nur.zwei"));
    }

    [Fact]
    public void FailureMarkerToldApartFromSignature()
    {
        // Only the third part differs from the case below: this one yields true, and the short
        // signature -_8- yields false.
        Assert.True(utils.GetSignatureinheitAusgefallenFromJWSKompakt("eyJhbGciOiJFUzI1NiJ9.X1IxLUFUMV8xXzE3.U2ljaGVyaGVpdHNlaW5yaWNodHVuZyBhdXNnZWZhbGxlbg"));
        Assert.False(utils.GetSignatureinheitAusgefallenFromJWSKompakt("eyJhbGciOiJFUzI1NiJ9.X1IxLUFUMV8xXzE3.-_8-"));
    }
}
