/*
 * Provides COM-visible helpers and static routines for a cash register's signature device. They
 * create a Base64 AES key and a short checksum for it, read certificate serial numbers from smart
 * cards in local PC/SC readers or from a TCP server, and build JWS compact signatures and
 * machine-readable codes for receipt data. GetSEEZertifikatSeriennummer relies on Utils_Intern to
 * enumerate readers. Signieren hashes the JWS signing input and has the card sign it, and
 * substitutes a fixed failure text when no signature is obtained. Each method catches all
 * exceptions and reports failure through an empty string or false instead of throwing.
 */
using System;
using PCSC;
using PCSC.Exceptions;
using PCSC.Iso7816;
using Cashregister.Smartcard;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Linq;
using System.Net.Sockets;


namespace DalveTo
{
  /// <summary>
  /// No class interface is generated, so COM clients reach the members only through IUtils; the
  /// GUID and ProgId are what COM registrations refer to.
  /// </summary>
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("943FDB0C-BF10-4621-B502-2A8F3F30BEFD")]
  [ProgId("DalveTo.Utils")]
  public class Utils : IUtils
  {
    #region Methoden
    /// <summary>AES Schlüssel erzeugen und Base64 encoded zurückgeben</summary>
    public string GetAESSchluesselBase64Encoded()
    {
      try
      {
        // The key bytes from RKAesIcm.GenerateKey are returned as standard Base64, and any failure
        // gives an empty string.
        return Convert.ToBase64String(RKAesIcm.GenerateKey());
      }
      catch
      {
        return "";
      }
    }

    /// <summary>Zu einem Base64 encoded AES Schlüssel die Prüfsumme erzeugen.</summary>
    public string GetAESSchluesselPruefsumme(string base64AESKey)
    {
      try
      {
        // The checksum is computed over the UTF-8 bytes of the Base64 text itself, not over the
        // decoded key bytes.
        byte[] bytesAESKey = Encoding.UTF8.GetBytes(base64AESKey);

        SHA256 sha256hash = SHA256.Create();
        byte[] hash = sha256hash.ComputeHash(bytesAESKey);

        var bytesListe = new List<byte>(hash);

        // Three hash bytes are 24 bits, which encode to exactly four Base64 characters without
        // padding, so the checksum is always four characters long.
        return Convert.ToBase64String(bytesListe.GetRange(0, 3).ToArray()).Replace("=", "");
      }
      catch
      {
        return "";
      }
    }

    /// <summary>Das Zertifikat der Signaturinheit auslesen.</summary>
    public bool GetSEEZertifikatSeriennummer(out string hexZertifikat)
    {
      hexZertifikat = "";
      try
      {
        // With false, the scan stops at the first reader that yields a serial, so the list holds
        // zero or one entry and the count check asks whether any card answered.
        List<string> list = Utils_Intern.GetSEEZertifikatSeriennummern(false);
        if (list.Count() == 1)
        {
          hexZertifikat = list[0];
          return true;
        }
      }
      catch { }

      return false;
    }

    /// <summary>Alle verfügbaren Zertifikat der Signaturinheiten auslesen.</summary>
    public bool GetAllSEEZertifikatSeriennummern(string HostName, string Port, out string hexZertifikate)
    {
      hexZertifikate = "";

      // A null or empty host or port fails before any connection is attempted.
      if (string.IsNullOrEmpty(HostName) || string.IsNullOrEmpty(Port))
      {
        return false;
      }

      bool bRC = false;
      try
      {
        // A non-numeric port makes Convert.ToInt32 throw; the outer catch then turns that into a
        // false result.
        TcpClient client = new TcpClient(HostName, Convert.ToInt32(Port));
        using (NetworkStream stream = client.GetStream())
        {
          // The 5000 ms timeout bounds how long reading the reply may block; a timeout throws and
          // ends in a false result.
          stream.ReadTimeout = 5000;

          SCRksvSocketData socketData = new SCRksvSocketData();
          socketData.FunktionCode = SCRksvSocketFunktionCode.GET_SEE_SNR;

          byte[] sendData = Encoding.UTF8.GetBytes(SocketDataSerialisation.ObjectToString(socketData));
          stream.Write(sendData, 0, sendData.Count());
          stream.Flush();

          // Assume that the server sends a response.
          SCRksvSocketData socketRetData = SocketDataSerialisation.StreamToObject(stream);
          // Success requires a reply that carries a serial list, so a reply with an empty list
          // still returns true with an empty string.
          if ((socketRetData != null) && (socketRetData.Out_SEE_SNR_Liste != null))
          {
            StringBuilder list = new StringBuilder();
            foreach (string see in socketRetData.Out_SEE_SNR_Liste)
            {
              // Serials are joined with a pipe, so ["A1", "B2"] becomes "A1|B2".
              if (list.Length > 0)
              {
                list.Append("|");
              }
              list.Append(see);
            }
            hexZertifikate = list.ToString();
            bRC = true;
          }
        }
        client.Close();
      }

      catch { }

      return bRC;
    }

    /// <summary>Base64URL decodierten Beleg Daten zurückgeben</summary>
    /// <param name="JWSKompaktData">Base64URL 3 teilige JWS kompakt Darstellung</param>
    public string GetMaschinenLesbarenCodeFromJWSKompakt(string JWSKompaktData)
    {
      try
      {
        // JWS Format (Siehe RFC7515)
        // BASE64URL(UTF8(JWS Protected Header)) || '.' ||
        // BASE64URL(JWS Payload) || '.' ||
        // BASE64URL(JWS Signature)

        string[] jwsDaten = JWSKompaktData.Split('.');
        // Any input that does not split into exactly three dot-separated parts yields an empty
        // string.
        if (jwsDaten.Count() == 3) // Sollte immer so sein
        {
          // The payload is decoded to text and the signature is converted to standard Base64,
          // joined by an underscore. This is the same shape that Signieren builds as
          // MaschinenLesbarerCode.
          return Tools.FromBase64URL(jwsDaten[1]) + "_" + Tools.Base64URLToBase64(jwsDaten[2]);
        }
      }
      catch { }
      return "";
    }

    /// <summary>Prüfen ob im JWS Compact – "Sicherheitseinrichtung ausgefallen" steht.</summary>
    /// <param name="JWSKompaktData">Base64URL 3 teilige JWS kompakt Darstellung</param>
    public bool GetSignatureinheitAusgefallenFromJWSKompakt(string JWSKompaktData)
    {
      try
      {
        // JWS Format (Siehe RFC7515)
        // BASE64URL(UTF8(JWS Protected Header)) || '.' ||
        // BASE64URL(JWS Payload) || '.' ||
        // BASE64URL(JWS Signature)

        string[] jwsDaten = JWSKompaktData.Split('.');
        if (jwsDaten.Count() == 3) // Sollte immer so sein
        {
          // Matches the signature segment against the Base64URL failure text that Signieren writes
          // when the card cannot sign.
          return jwsDaten[2] == Tools.ToBase64URL("Sicherheitseinrichtung ausgefallen");
        }
      }
      catch { }
      return false;
    }

    /// <summary>Prüfen ob RDB Windows Server Läuft.</summary>
    public bool CheckRemoteServerRunning(string HostName, string Port)
    {
      bool bRC = false;

      try
      {
        // Returns true only if the server answers with Out_ServerRunOK set; a failed connection, a
        // timeout or a null reply all give false.
        TcpClient client = new TcpClient(HostName, Convert.ToInt32(Port));
        using (NetworkStream stream = client.GetStream())
        {
          stream.ReadTimeout = 5000;

          SCRksvSocketData socketData = new SCRksvSocketData();
          socketData.FunktionCode = SCRksvSocketFunktionCode.CHECK_SERVER_RUNNING;

          byte[] sendData = Encoding.UTF8.GetBytes(SocketDataSerialisation.ObjectToString(socketData));
          stream.Write(sendData, 0, sendData.Count());
          stream.Flush();

          // Assume that the server sends a response.
          SCRksvSocketData socketRetData = SocketDataSerialisation.StreamToObject(stream);
          if (socketRetData != null)
          {
            bRC = socketRetData.Out_ServerRunOK;
          }
        }
        client.Close();
      }
      catch { }

      return bRC;
    }
    #endregion
  }

  public static class Utils_Intern
  {
    /// <summary>Alle verfügbaren Zertifikat der Signaturinheiten auslesen.</summary>
    public static List<string> GetSEEZertifikatSeriennummern(bool bAlle)
    {
      List<string> list = new List<string>();

      try
      {
        // The context is released explicitly and is also disposed by the using block.
        using (SCardContext ctx = new SCardContext())
        {
          ctx.Establish(SCardScope.System);
          var readerNames = ctx.GetReaders();

          if (readerNames != null && readerNames.Length > 0)
          {
            foreach (var readerName in readerNames)
            {
              try
              {
                // Readers are opened in shared mode, and a reader whose card cannot be created or
                // read is skipped by the inner catch.
                using (var isoReader = new IsoReader(ctx, readerName, SCardShareMode.Shared, SCardProtocol.Any, false))
                {
                  var cashRegisterReader = CashRegisterSmartCardFactory.createInstance(isoReader);
                  string snr = cashRegisterReader.readCertificateSerialHex();
                  snr = snr.Trim();
                  if (!string.IsNullOrEmpty(snr))
                  {
                    list.Add(snr);
                  }
                }
              }
              catch { }
              // When bAlle is false, scanning stops as soon as one serial has been collected.
              if (!bAlle && (list.Count > 0)) { break; }
            }
          }
          ctx.Release();
        }
      }
      catch { }

      return list;
    }


    /// <summary>Sichere Signatur für Belegdaten erstellen</summary>
    public static bool Signieren(string hexSEEZertSNrUse, string AufbereiteteBelegDaten, out string JWSSignaturKompakt, out string MaschinenLesbarerCode, out string Error)
    {
      Error = "";
      JWSSignaturKompakt = "";
      MaschinenLesbarerCode = "";

      // Empty receipt data is rejected before anything is hashed or sent to a card.
      if (string.IsNullOrEmpty(AufbereiteteBelegDaten))
      {
        Error = "Aufbereitete Belegdaten nicht vorhanden.";
        return false;
      }

      try
      {
        // The protected header is fixed to ES256, and the header and receipt data are
        // Base64URL-encoded and joined by a dot to form the JWS signing input.
        string sBase64UrlCodierterHeader = Tools.ToBase64URL("{\"alg\":\"ES256\"}");
        string sBase64UrlCodierteBelegDaten = Tools.ToBase64URL(AufbereiteteBelegDaten);

        // -------------------------------------------------------
        // BASE64URL(UTF8(Protected header)) || '.' ||
        // BASE64URL(AufbereiteteBelegDaten)
        string SignaturEingabe = string.Format("{0}.{1}", sBase64UrlCodierterHeader, sBase64UrlCodierteBelegDaten);
        // -------------------------------------------------------

        byte[] SignaturEingabeBytes = Encoding.UTF8.GetBytes(SignaturEingabe);

        // SHA-256 Hashwert für empfangene Daten generieren
        SHA256Managed objSHA256Managed = new SHA256Managed();
        // The card is given the 32-byte SHA-256 hash of the signing input, not the text itself.
        byte[] hash = objSHA256Managed.ComputeHash(SignaturEingabeBytes, 0, SignaturEingabeBytes.Length);
        objSHA256Managed.Dispose();

        try
        {
          byte[] Signatur;
          using (SCardContext ctx = new SCardContext())
          {
            ctx.Establish(SCardScope.System);
            var readerNames = ctx.GetReaders();

            if (readerNames == null || readerNames.Length == 0)
            {
              ctx.Release();
              // Having no readers is thrown into the inner catch, which produces failure-marked
              // output while the method still returns true.
              throw new Exception("Signatureinheit ausgefallen");
            }

            string sReaderNameUse = "";
            // A requested serial is compared case-insensitively against each reader's card. If
            // none matches, the reader name stays empty, opening it throws, and the failure marker
            // is used; with no serial requested, the first reader is used.
            if (!string.IsNullOrEmpty(hexSEEZertSNrUse))
            {
              hexSEEZertSNrUse = hexSEEZertSNrUse.ToLower();
              foreach (var readerName in readerNames)
              {
                try
                {
                  using (var isoReader = new IsoReader(ctx, readerName, SCardShareMode.Shared, SCardProtocol.Any, false))
                  {
                    var cashRegisterReader = CashRegisterSmartCardFactory.createInstance(isoReader);
                    if (hexSEEZertSNrUse == cashRegisterReader.readCertificateSerialHex().ToLower())
                    {
                      sReaderNameUse = readerName;
                      break;
                    }
                  }
                }
                catch { }
              }
            }
            else
            {
              sReaderNameUse = readerNames[0];
            }

            using (var isoReader = new IsoReader(ctx, sReaderNameUse, SCardShareMode.Shared, SCardProtocol.Any, false))
            {
              var cashRegisterReader = CashRegisterSmartCardFactory.createInstance(isoReader);
              Signatur = cashRegisterReader.sign("123456", hash);
            }
            ctx.Release();
          }

          // JWS Beleg Signatur – JSON Web Signature Format (Siehe RFC7515)
          JWSSignaturKompakt = string.Format("{0}.{1}", SignaturEingabe, Tools.ToBase64URL(Signatur));

          // QR Code Beleg – maschinenlesbarer Code Stufe 2
          MaschinenLesbarerCode = string.Format("{0}_{1}", AufbereiteteBelegDaten, Convert.ToBase64String(Signatur));
        }
        catch
        {
          // Any failure during card access replaces the signature with the failure text in both
          // outputs and still returns true; callers detect this case with
          // GetSignatureinheitAusgefallenFromJWSKompakt.
          JWSSignaturKompakt = string.Format("{0}.{1}", SignaturEingabe, Tools.ToBase64URL("Sicherheitseinrichtung ausgefallen"));
          MaschinenLesbarerCode = string.Format("{0}_{1}", AufbereiteteBelegDaten, Convert.ToBase64String(Encoding.UTF8.GetBytes("Sicherheitseinrichtung ausgefallen")));
        }

        return true;
      }
      catch (Exception ex)
      {
        // Only exceptions outside the card-signing block reach here, giving false along with the
        // exception message.
        Error = ex.Message;
        return false;
      }
    }
  }
}
