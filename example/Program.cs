// Does the cash-register program's part: it creates the three COM classes and reaches each only
// through its COM interface, running one command from the arguments (see README.md).
using System;
using System.Globalization;
using DalveTo;

IUtils utils = new Utils();
ISign sign = new Sign();
ISCWareApiClient api = new ValreZaApiClient();
CultureInfo inv = CultureInfo.InvariantCulture;

// A missing first argument picks the default branch and prints the command list; the other
// branches index args directly, so too few arguments throw IndexOutOfRangeException.
switch (args.Length > 0 ? args[0] : "")
{
    case "aeskey":
        Console.WriteLine(utils.GetAESSchluesselBase64Encoded());
        break;
    case "pruefsumme":
        Console.WriteLine(utils.GetAESSchluesselPruefsumme(args[1]));
        break;
    case "seriennummer":
        // The call fills the out argument before WriteLine runs, so the line shows the success
        // flag and then the hex serial.
        Console.WriteLine("{0} {1}", utils.GetSEEZertifikatSeriennummer(out string serial), serial);
        break;
    case "seriennummern":
        Console.WriteLine("{0} {1}", utils.GetAllSEEZertifikatSeriennummern(args[1], args[2], out string serials), serials);
        break;
    case "serverlaeuft":
        Console.WriteLine(utils.CheckRemoteServerRunning(args[1], args[2]));
        break;
    case "beleg":
        // Arguments 1 to 13 follow the parameter order of BelegdatenAufbereiten; the date and
        // amounts are parsed with the invariant culture, so 1234.5 is written with a point, while
        // short.Parse uses the current culture.
        bool ok = sign.BelegdatenAufbereiten(args[1], short.Parse(args[2]), args[3], args[4], args[5], DateTime.Parse(args[6], inv),
            double.Parse(args[7], inv), double.Parse(args[8], inv), double.Parse(args[9], inv), double.Parse(args[10], inv), double.Parse(args[11], inv), args[12], args[13]);
        Console.WriteLine("BelegdatenAufbereiten: {0} {1}", ok, sign.LastError());
        Console.WriteLine("Belegdaten: " + sign.GetAufbereiteteBelegDaten());
        if (args.Length > 14)
        {
            // Any 15th argument other than remote, such as lokal, signs locally; remote needs a
            // host, port and serial as arguments 15 to 17.
            ok = args[14] == "remote" ? sign.SignierenRemote(args[15], args[16], args[17]) : sign.Signieren();
            Console.WriteLine("Signieren: {0} {1}", ok, sign.LastError());
            Console.WriteLine("JWS: " + sign.GetJWSSignaturKompaktDaten());
            Console.WriteLine("QR: " + sign.GetMaschinenlesbarenCode());
        }
        break;
    case "qr":
        Console.WriteLine(utils.GetMaschinenLesbarenCodeFromJWSKompakt(args[1]));
        break;
    case "ausgefallen":
        Console.WriteLine(utils.GetSignatureinheitAusgefallenFromJWSKompakt(args[1]));
        break;
    case "artikel":
        int status;
        string result;
        // All three numbers are parsed before the operation is chosen, and any operation word
        // other than insert or update deletes.
        int interfaceId = int.Parse(args[2]), port = int.Parse(args[4]), bufferLength = int.Parse(args[7]);
        if (args[1] == "insert")
            api.InsertArtikel(interfaceId, args[3], port, args[5], args[6], out status, out result, bufferLength);
        else if (args[1] == "update")
            api.UpdateArtikel(interfaceId, args[3], port, args[5], args[6], out status, out result, bufferLength);
        else
            api.DeleteArtikel(interfaceId, args[3], port, args[5], args[6], out status, out result, bufferLength);
        Console.WriteLine("{0} {1}", status, result);
        break;
    default:
        Console.WriteLine("Befehle: aeskey | pruefsumme KEY | seriennummer | seriennummern HOST PORT | serverlaeuft HOST PORT | beleg <13 Werte> [lokal | remote HOST PORT SERIAL] | qr JWS | ausgefallen JWS | artikel insert|update|delete INTERFACEID HOST PORT SECRET JSON BUFLEN");
        break;
}
