/*
 * Exposes three article calls to COM as a dual interface under a fixed GUID; all share one
 * parameter list, taking an interface ID, host, port, secret and JSON and giving back the HTTP
 * status and result text through out parameters.
 */
namespace DalveTo
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("2E7F9A14-C3B6-4D08-8F51-A6D0E4B9C37D")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISCWareApiClient
    {
        void InsertArtikel(int InterfaceID, string Host, int Port, string Secret, string Json, out int HttpStatus, out string HttpResult, int HttpResultBufferLen);
        void UpdateArtikel(int InterfaceID, string Host, int Port, string Secret, string Json, out int HttpStatus, out string HttpResult, int HttpResultBufferLen);
        void DeleteArtikel(int InterfaceID, string Host, int Port, string Secret, string Json, out int HttpStatus, out string HttpResult, int HttpResultBufferLen);
    }
}
