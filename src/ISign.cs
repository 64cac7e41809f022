/*
 * Exposes the receipt steps to COM as a dual interface under a fixed GUID. BelegdatenAufbereiten
 * prepares the receipt data, Signieren or SignierenRemote signs it, and the getters and LastError
 * report the results; the example program calls them in that order and prints LastError after each
 * step.
 */
namespace DalveTo
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("9C41D7E2-6B83-4A5F-B0D9-3E2A8C17F540")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISign
    {
        string LastError();
        string GetAufbereiteteBelegDaten();
        string GetJWSSignaturKompaktDaten();
        string GetMaschinenlesbarenCode();
        bool BelegdatenAufbereiten(string Buchungsart, short KassenID, string base64AESKey, string HexZertifikatSeriennummer, string BelegNummer, DateTime BelegDatumUndZeit, double BetragNormal, double BetragErmaessigt1, double BetragErmaessigt2, double BetragNull, double BetragBesonders, string strUmsatzZaehler, string KompaktVorBeleg);
        bool Signieren();
        bool SignierenRemote(string HostName, string Port, string hexSEEZertSNrUse);
    }
}
