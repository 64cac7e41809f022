// Jobs that reach the stand-ins that stubs/start.sh starts: the two signing cards (through pcscd),
// the remote signing server on 127.0.0.1:35990 and the shop's article API on 127.0.0.1:35991.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalveTo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StandInTests
{
    /// <summary>
    /// SignPort is text because the signing-server calls take the port as a string, while the
    /// article API calls take ApiPort as an int.
    /// </summary>
    private const string Host = "127.0.0.1", SignPort = "35990", ApiHost = "http://127.0.0.1", Secret = "geheim";
    private const int ApiPort = 35991;

    /// <summary>
    /// xUnit builds a new instance for each test, so the receipt state that PrepareReceipt puts
    /// into sign does not carry over from one test to the next.
    /// </summary>
    private readonly IUtils utils = new Utils();
    private readonly ISign sign = new Sign();
    private readonly ISCWareApiClient api = new ValreZaApiClient();

    private static X509Certificate2 Card(int index)
    {
        // Climbs from the build output folder towards the root until a folder holding stubs/cards
        // turns up; if none exists, GetDirectoryName returns null at the root and Path.Combine
        // throws.
        string dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs", "cards")))
            dir = Path.GetDirectoryName(dir);
        return X509CertificateLoader.LoadCertificateFromFile(Path.Combine(dir, "stubs", "cards", "card" + index + ".cer"));
    }

    private static bool SignedBy(string jws, X509Certificate2 card)
    {
        // A compact JWS is header.payload.signature, and the signature covers the ASCII text
        // "header.payload".
        string[] teile = jws.Split('.');
        // The parts are Base64URL, so they are turned into standard Base64 before Convert can
        // decode them.
        byte[] signatur = Convert.FromBase64String(Tools.Base64URLToBase64(teile[2]));
        // VerifyData expects the raw r||s signature form that ES256 JWS uses, with SHA-256 over
        // the signed text.
        return card.GetECDsaPublicKey().VerifyData(Encoding.ASCII.GetBytes(teile[0] + "." + teile[1]), signatur, HashAlgorithmName.SHA256);
    }

    private void PrepareReceipt()
    {
        // Every signing test calls this first, because Signieren and SignierenRemote sign the
        // receipt prepared here; the receipt names card 0's serial.
        Assert.True(sign.BelegdatenAufbereiten("", 1, utils.GetAESSchluesselBase64Encoded(), Card(0).SerialNumber, "17", DateTime.Now, 12.5, 0, 0, 0, 0, "1250", "Vorbeleg"));
    }

    [Fact]
    public void SerialOfTheLocalCard()
    {
        Assert.True(utils.GetSEEZertifikatSeriennummer(out string serial));
        // The local card seen through pcscd is card 0.
        Assert.Equal(Card(0).SerialNumber, serial);
    }

    [Fact]
    public void SignOnTheLocalCard()
    {
        PrepareReceipt();
        Assert.True(sign.Signieren());
        string jws = sign.GetJWSSignaturKompaktDaten();
        Assert.True(SignedBy(jws, Card(0)));
        // The machine-readable code that the signer builds must equal the one that Utils derives
        // from the JWS.
        Assert.Equal(utils.GetMaschinenLesbarenCodeFromJWSKompakt(jws), sign.GetMaschinenlesbarenCode());
        Assert.False(utils.GetSignatureinheitAusgefallenFromJWSKompakt(jws));
    }

    [Fact]
    public void RemoteServerRunning()
    {
        Assert.True(utils.CheckRemoteServerRunning(Host, SignPort));
        // Nothing listens on port 35999, so that check must report false.
        Assert.False(utils.CheckRemoteServerRunning(Host, "35999"));
    }

    [Fact]
    public void AllSerialsOfTheRemoteServer()
    {
        Assert.True(utils.GetAllSEEZertifikatSeriennummern(Host, SignPort, out string serials));
        // The server lists the serials of both cards, joined with '|', card 0 first.
        Assert.Equal(Card(0).SerialNumber + "|" + Card(1).SerialNumber, serials);
        Assert.False(utils.GetAllSEEZertifikatSeriennummern("", SignPort, out serials));
    }

    [Fact]
    public void SignThroughTheRemoteServerElseLocally()
    {
        PrepareReceipt();
        // The serial is passed in lower case and card 1 still signs, so the serial lookup does not
        // depend on case.
        Assert.True(sign.SignierenRemote(Host, SignPort, Card(1).SerialNumber.ToLower()));
        Assert.True(SignedBy(sign.GetJWSSignaturKompaktDaten(), Card(1)));

        // With no server on 35999 the call still succeeds, and the signature still checks against
        // card 1's key.
        Assert.True(sign.SignierenRemote(Host, "35999", Card(1).SerialNumber));
        Assert.True(SignedBy(sign.GetJWSSignaturKompaktDaten(), Card(1)));
    }

    // Answers one request with the reply in two parts, as TCP may deliver it, and returns the port.
    private static string ServeInTwoParts(SCRksvSocketData reply)
    {
        // Port 0 lets the system choose a free port, which the caller reads back below.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task.Run(() =>
        {
            using TcpClient client = listener.AcceptTcpClient();
            NetworkStream stream = client.GetStream();
            // A single Read takes the request, up to 8192 bytes, and its content is ignored.
            stream.Read(new byte[8192]);
            byte[] data = Encoding.UTF8.GetBytes(SocketDataSerialisation.ObjectToString(reply));
            stream.Write(data, 0, data.Length / 2);
            // The pause makes the first half arrive on its own, so a client that stops after one
            // read gets an incomplete reply.
            Thread.Sleep(300);
            stream.Write(data, data.Length / 2, data.Length - data.Length / 2);
            // The listener serves one connection only, so each remote call needs its own
            // ServeInTwoParts.
            listener.Stop();
        });
        return ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
    }

    [Fact]
    public void RemoteReplyInTwoParts()
    {
        string port = ServeInTwoParts(new SCRksvSocketData { Out_SEE_SNR_Liste = new() { "A1", "B2" } });
        Assert.True(utils.GetAllSEEZertifikatSeriennummern(Host, port, out string serials));
        Assert.Equal("A1|B2", serials);

        PrepareReceipt();
        port = ServeInTwoParts(new SCRksvSocketData { Out_JWSSignaturKompakt = "a.b.c", Out_MaschinenLesbarerCode = "_R1-AT1_c" });
        Assert.True(sign.SignierenRemote(Host, port, "A1"));
        // The JWS comes back exactly as the server sent it; the fake "a.b.c" value is not verified
        // against any card.
        Assert.Equal("a.b.c", sign.GetJWSSignaturKompaktDaten());
    }

    [Fact]
    public void InsertUpdateDeleteArticle()
    {
        // The last argument caps the length of result; 200 is enough for these replies.
        api.InsertArtikel(1, ApiHost, ApiPort, Secret, "{\"id\":\"T1\",\"name\":\"Kaffee\"}", out int status, out string result, 200);
        Assert.Equal(200, status);
        Assert.Contains("T1", result);
        api.UpdateArtikel(1, ApiHost, ApiPort, Secret, "[{\"id\":\"T1\",\"name\":\"Tee\"}]", out status, out result, 200);
        Assert.Equal(200, status);
        api.DeleteArtikel(1, ApiHost, ApiPort, Secret, "{\"id\":\"T1\"}", out status, out result, 200);
        Assert.Equal(200, status);
        api.DeleteArtikel(1, ApiHost, ApiPort, Secret, "{\"id\":\"T1\"}", out status, out result, 200);
        // The article is already gone after the first delete, so deleting it again gives 404.
        Assert.Equal(404, status);
    }

    [Fact]
    public void ArticleCallErrorsAndShortBuffer()
    {
        api.InsertArtikel(1, ApiHost, ApiPort, "falsch", "{\"id\":\"T2\"}", out int status, out string result, 200);
        Assert.Equal(401, status);
        api.InsertArtikel(2, ApiHost, ApiPort, Secret, "{\"id\":\"T2\"}", out status, out result, 200);
        // Interface 2 is refused with status 501 and this message text.
        Assert.Equal((501, "InterfaceID ungültig."), (status, result));
        api.InsertArtikel(1, ApiHost, ApiPort, Secret, "{\"id\":\"T2\"}", out status, out result, 5);
        // With a cap of 5, only the first five characters of the reply remain, while the status
        // stays 200.
        Assert.Equal((200, "{\"ges"), (status, result));
    }
}
