/*
 * Builds the data string for a receipt in a fixed underscore-separated layout, then has it signed,
 * either locally or by a service reached over TCP. BelegdatenAufbereiten must run first, since
 * both signing methods read the string it stores. Results and errors are kept in fields and read
 * through the getter methods. Methods report failure by returning false with the reason in
 * LastError.
 */
namespace DalveTo
{
    using System;
    using System.Text;
    using System.Runtime.InteropServices;
    using System.Linq;
    using System.Globalization;

    using System.Net;
    using System.Net.Sockets;

    [ClassInterface(ClassInterfaceType.None)]
    [Guid("E8D00ED4-99D6-45FE-A82C-952F914E0C35"), ProgId("DalveTo.Sign")]
    public class Sign : ISign
    {
        /// <summary>
        /// m_LastError is not cleared when preparation succeeds, so it can still hold an earlier
        /// error.
        /// </summary>
        private string m_LastError;
        private string m_AufbereiteteBelegDaten;
        private string m_JWSSignaturKompakt;
        private string m_MaschinenLesbarerCode;

        public string LastError() { return m_LastError; }

        public string GetAufbereiteteBelegDaten() { return m_AufbereiteteBelegDaten; }

        public string GetJWSSignaturKompaktDaten() { return m_JWSSignaturKompakt; }

        public string GetMaschinenlesbarenCode() { return m_MaschinenLesbarerCode; }



        /// <summary>
        /// The prepared string is cleared first, so a failed call leaves it empty rather than
        /// holding the previous receipt. A serial number that is null or blank, or a counter text
        /// Convert.ToInt64 cannot parse, throws into the catch and returns false.
        /// </summary>
        public bool BelegdatenAufbereiten(string Buchungsart, short KassenID, string base64AESKey, string HexZertifikatSeriennummer, string BelegNummer, DateTime BelegDatumUndZeit, double BetragNormal, double BetragErmaessigt1, double BetragErmaessigt2, double BetragNull, double BetragBesonders, string strUmsatzZaehler, string KompaktVorBeleg)
        {
            m_AufbereiteteBelegDaten = "";
            
            try
            {
                if (HexZertifikatSeriennummer.Trim().Length == 0)
                    throw new Exception("Belegdaten-Aufbereiten: Die Seriennummer der SEE muss bereitgestellt werden.");

                Int64 UmsatzZaehler = System.Convert.ToInt64(strUmsatzZaehler);
                string EncryptedUmsatzZaehlerBase64 = "";

                // A non-empty Buchungsart replaces the encrypted turnover counter with the base64
                // of its own UTF-8 text; only when it is null or empty is the counter encrypted.
                if ((Buchungsart != null) && (Buchungsart.Length > 0))
                {
                    EncryptedUmsatzZaehlerBase64 = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(Buchungsart));
                }
                else
                    EncryptedUmsatzZaehlerBase64 = Tools.EncryptUmsatzZaehlerBase64(UmsatzZaehler, KassenID, BelegNummer, base64AESKey);


                StringBuilder sb = new StringBuilder();
                // Amounts as 0,00: a comma as decimal mark and no group separator, whatever the machine's culture.
                NumberFormatInfo Betragsformat = new NumberFormatInfo { NumberDecimalSeparator = "," };

                // Example layout: KassenID 1, receipt 4711 and BetragNormal 12.5 give
                // "_R1-AT1_1_4711_<date>_12,50_0,00_0,00_0,00_0,00_<counter>_<serial>_<chain>".
                // 1234.5 gives "1234,50" with no group separator, and -3 gives "-3,00".
                sb.Append("_R1-AT1");
                sb.Append("_");
                sb.Append(KassenID.ToString());
                sb.Append("_");
                sb.Append(BelegNummer);
                sb.Append("_");
                sb.Append(Tools.GetFormatedDateStr(BelegDatumUndZeit));
                sb.Append("_");
                sb.Append(BetragNormal.ToString("0.00", Betragsformat));
                sb.Append("_");
                sb.Append(BetragErmaessigt1.ToString("0.00", Betragsformat));
                sb.Append("_");
                sb.Append(BetragErmaessigt2.ToString("0.00", Betragsformat));
                sb.Append("_");
                sb.Append(BetragNull.ToString("0.00", Betragsformat));
                sb.Append("_");
                sb.Append(BetragBesonders.ToString("0.00", Betragsformat));
                sb.Append("_");
                sb.Append(EncryptedUmsatzZaehlerBase64);
                sb.Append("_");
                sb.Append(HexZertifikatSeriennummer);
                sb.Append("_");
                sb.Append(Tools.GetVerkettungswertBase64(KompaktVorBeleg));

                m_AufbereiteteBelegDaten = sb.ToString();

                return true;

            }
            catch (Exception Ex)
            {
                m_LastError = Ex.Message;
                return false;
            }

        }

        public bool Signieren()
        {
            // Local signing passes null where the remote fallback passes the serial number.
            return Utils_Intern.Signieren(null, m_AufbereiteteBelegDaten,out m_JWSSignaturKompakt, out m_MaschinenLesbarerCode, out m_LastError);
        }

        /// <summary>
        /// Sends the prepared string to the signing service and waits for its reply. An error text
        /// in the reply returns false with "Fatal Error: " in front, and a reply that never parses
        /// returns false with an empty LastError. Any exception, such as a failed connect, a bad
        /// port string or a read timeout, falls back to local signing with the given serial number.
        /// </summary>
        public bool SignierenRemote(string HostName, string Port, string hexSEEZertSNrUse)
        {
            m_LastError = "";

            try
            {
                bool bOk = false;

                TcpClient client = new TcpClient(HostName, Convert.ToInt32(Port));
                using (NetworkStream ns = client.GetStream())
                {
                    // After 5000 ms without data a read throws, which leads to the local fallback.
                    ns.ReadTimeout = 5000;

                    SCRksvSocketData data = new SCRksvSocketData();
                    data.FunktionCode = SCRksvSocketFunktionCode.SIGNIERE_DATEN;
                    data.In_hexSEEZertSNrUse = hexSEEZertSNrUse;
                    data.In_AufbereiteteBelegdaten = m_AufbereiteteBelegDaten;
                    // The request has no length prefix or terminator; the receiver has to find its
                    // end by parsing the XML.
                    byte[] buffer = Encoding.UTF8.GetBytes(SocketDataSerialisation.ObjectToString(data));
                    ns.Write(buffer, 0, buffer.Count());
                    ns.Flush();

                    SCRksvSocketData answer = SocketDataSerialisation.StreamToObject(ns);
                    if (answer != null)
                    {
                        if (!string.IsNullOrEmpty(answer.LastError))
                            m_LastError = "Fatal Error: " + answer.LastError;
                        else
                        {
                            this.m_JWSSignaturKompakt = answer.Out_JWSSignaturKompakt;
                            this.m_MaschinenLesbarerCode = answer.Out_MaschinenLesbarerCode;
                            bOk = true;
                        }
                    }

                }
                client.Close();

                return bOk;
            }
            catch
            {
                return Utils_Intern.Signieren(hexSEEZertSNrUse, m_AufbereiteteBelegDaten,out m_JWSSignaturKompakt, out m_MaschinenLesbarerCode, out m_LastError);
            }
        }

    }
}
