// Stand-in for the signing card library (namespace Cashregister.Smartcard), which no package registry
// serves. Only the members that DalveTo calls; each does the card's APDUs through the IsoReader.
namespace Cashregister.Smartcard
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using PCSC.Exceptions;
    using PCSC.Iso7816;

    public static class CashRegisterSmartCardFactory
    {
        public static CashRegisterSmartCard createInstance(IsoReader reader)
        {
            return new CashRegisterSmartCard(reader);
        }
    }

    public class CashRegisterSmartCard
    {
        private const int ChunkLength = 128;
        private readonly IsoReader reader;

        internal CashRegisterSmartCard(IsoReader reader)
        {
            this.reader = reader;
        }

        /// <summary>Reads the certificate file C000 and returns the certificate's serial number in hex.</summary>
        public string readCertificateSerialHex()
        {
            Send(new byte[] { 0x00, 0xA4, 0x02, 0x0C, 0x02, 0xC0, 0x00 });
            List<byte> der = new List<byte>();
            int total = int.MaxValue;
            while (der.Count < total)
            {
                int length = Math.Min(ChunkLength, total - der.Count);
                der.AddRange(Send(new byte[] { 0x00, 0xB0, (byte)(der.Count >> 8), (byte)der.Count, (byte)length }));
                if (total == int.MaxValue)
                    total = DerLength(der);
            }
            return X509CertificateLoader.LoadCertificate(der.ToArray()).SerialNumber;
        }

        /// <summary>VERIFY with the PIN, then PSO: COMPUTE DIGITAL SIGNATURE over the hash; returns r||s.</summary>
        public byte[] sign(string pin, byte[] hash)
        {
            byte[] pinBytes = Encoding.ASCII.GetBytes(pin);
            Send(new byte[] { 0x00, 0x20, 0x00, 0x81, (byte)pinBytes.Length }.Concat(pinBytes).ToArray());
            return Send(new byte[] { 0x00, 0x2A, 0x9E, 0x9A, (byte)hash.Length }.Concat(hash).Concat(new byte[] { 0x00 }).ToArray());
        }

        private byte[] Send(byte[] command)
        {
            byte[] response = reader.Transmit(command);
            int n = response.Length;
            if (n < 2 || response[n - 2] != 0x90 || response[n - 1] != 0x00)
                throw new PCSCException("Card answered " + Convert.ToHexString(response, Math.Max(0, n - 2), Math.Min(2, n)));
            return response.Take(n - 2).ToArray();
        }

        // Length of the whole DER SEQUENCE from its header: tag, then short or long form length.
        private static int DerLength(List<byte> der)
        {
            if (der[1] < 0x80)
                return 2 + der[1];
            int count = der[1] & 0x7F, length = 0;
            for (int i = 0; i < count; i++)
                length = (length << 8) | der[2 + i];
            return 2 + count + length;
        }
    }
}
