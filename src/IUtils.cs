/*
 * Exposes receipt helpers to COM as a dual interface: AES key generation and checksum, certificate
 * serials of the signing unit read here or from a remote host, a server check, and the QR text or
 * failure flag taken from a compact JWS.
 */
namespace DalveTo
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("5B0E6A3C-2F47-4C1D-9E8A-7D3B1F0C6A21")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IUtils
    {
        string GetAESSchluesselBase64Encoded();
        string GetAESSchluesselPruefsumme(string base64AESKey);
        bool GetSEEZertifikatSeriennummer(out string hexZertifikat);
        bool GetAllSEEZertifikatSeriennummern(string HostName, string Port, out string hexZertifikate);
        string GetMaschinenLesbarenCodeFromJWSKompakt(string JWSKompaktData);
        bool GetSignatureinheitAusgefallenFromJWSKompakt(string JWSKompaktData);
        bool CheckRemoteServerRunning(string HostName, string Port);
    }
}
