// Stand-in for the signing card (a device). Each of the two cards connects to one slot of the virtual
// reader vsmartcard-vpcd (127.0.0.1 ports 35963 and 35964), which pcscd serves as a PC/SC reader.
// vpcd's framing: each message is a 2-byte big-endian length, then that many bytes; a 1-byte message
// from the reader is a control (0 power off, 1 power on, 2 reset, 4 send the ATR), any other a command APDU.
// Each card makes its own P-256 key and self-signed certificate, written as DIR/cardN.cer (DER).
namespace StandIns
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;

    public class Card
    {
        private const string Pin = "123456";
        private static readonly byte[] Atr = { 0x3B, 0x80, 0x80, 0x01, 0x01 };

        private readonly ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        private readonly byte[] certificate;
        private bool selected;
        private bool verified;
        private int retries = 3;

        public static void Run(string dir)
        {
            Directory.CreateDirectory(dir);
            Thread[] threads = Enumerable.Range(0, 2).Select(i => new Thread(() => new Card(i, dir).Serve(35963 + i))).ToArray();
            foreach (Thread t in threads)
                t.Start();
            foreach (Thread t in threads)
                t.Join();
        }

        private Card(int index, string dir)
        {
            var request = new CertificateRequest("CN=Stand-in signing card " + index, key, HashAlgorithmName.SHA256);
            using (X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5)))
                certificate = cert.RawData;
            File.WriteAllBytes(Path.Combine(dir, "card" + index + ".cer"), certificate);
        }

        private void Serve(int port)
        {
            while (true)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", port))
                    using (NetworkStream stream = client.GetStream())
                    {
                        while (true)
                        {
                            byte[] header = ReadExactly(stream, 2);
                            byte[] message = ReadExactly(stream, header[0] << 8 | header[1]);
                            byte[] answer = message.Length == 1 ? Control(message[0]) : Apdu(message);
                            if (answer != null)
                                stream.Write(new[] { (byte)(answer.Length >> 8), (byte)answer.Length }.Concat(answer).ToArray());
                        }
                    }
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        private static byte[] ReadExactly(NetworkStream stream, int length)
        {
            byte[] buffer = new byte[length];
            stream.ReadExactly(buffer);
            return buffer;
        }

        private byte[] Control(byte code)
        {
            if (code == 4)
                return Atr;
            selected = verified = false;
            return null;
        }

        private byte[] Apdu(byte[] c)
        {
            byte[] data = c.Length > 5 ? c.Skip(5).Take(c[4]).ToArray() : new byte[0];
            switch ((c[1], c[2], c[3]))
            {
                case (0xA4, 0x02, 0x0C):
                    selected = data.SequenceEqual(new byte[] { 0xC0, 0x00 });
                    return selected ? Status(0x90, 0x00) : Status(0x6A, 0x82);
                case (0xB0, _, _):
                    int offset = c[2] << 8 | c[3];
                    if (!selected || offset > certificate.Length)
                        return Status(0x69, 0x86);
                    int le = c.Length > 4 && c[4] != 0 ? c[4] : 256;
                    return certificate.Skip(offset).Take(le).Concat(Status(0x90, 0x00)).ToArray();
                case (0x20, 0x00, 0x81):
                    verified = System.Text.Encoding.ASCII.GetString(data) == Pin;
                    // Here a correct PIN still verifies after the counter has reached 0 and resets
                    // it to 3, whereas a real smart card blocks the PIN once its retry counter is
                    // used up and refuses VERIFY.
                    retries = verified ? 3 : Math.Max(0, retries - 1);
                    return verified ? Status(0x90, 0x00) : Status(0x63, (byte)(0xC0 | retries));
                case (0x2A, 0x9E, 0x9A):
                    if (!verified)
                        return Status(0x69, 0x82);
                    return key.SignHash(data).Concat(Status(0x90, 0x00)).ToArray();
            }
            return Status(0x6D, 0x00);
        }

        private static byte[] Status(byte sw1, byte sw2)
        {
            return new[] { sw1, sw2 };
        }
    }
}
