/*
 * Sends article insert, update and delete requests from a COM caller to a REST service. Only
 * interface ID 1 is handled: it pairs the generic SCAPIClient with ScApiClientIXRINEX, which
 * supplies the HTTP verb, endpoint and auth header for each operation. SCAPIClient sends the JSON
 * body synchronously and keeps the status and response text of its last call. The outer method
 * copies these back, cut to the caller's buffer length. A fresh pair of objects is built per call,
 * so no state carries over between requests.
 */
namespace DalveTo
{
    using System;
    using System.Runtime.InteropServices;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;

    [ClassInterface(ClassInterfaceType.None)]
    [Guid("AEFBFBE0-298B-43D9-A0E1-EA786C532495"), ProgId("DalveTo.ValreZaApiClient")]

    public class ValreZaApiClient : ISCWareApiClient
    {
        public void InsertArtikel(int InterfaceID, string Host, int Port, string Secret, string Json,out int HttpStatus, out string HttpResult, int HttpResultBufferLen)
        {
            // These defaults (501 Not Implemented and the message) are what the caller gets for
            // any InterfaceID other than 1.
            HttpStatus = 501; HttpResult = "InterfaceID ungültig.";
            if (InterfaceID == 1)
            {
                SCAPIClient App = new SCAPIClient(new ScApiClientIXRINEX(Host, Port, Secret));
                App.InsertArtikel(Json);
                HttpStatus = App.GetLastHttpStatusCode();
                // The result is cut to HttpResultBufferLen characters: a 300-character body with a
                // buffer of 256 returns the first 256, and a body exactly as long as the buffer
                // goes through Substring and still comes back whole.
                if (HttpResultBufferLen > App.GetLastCallResult().Length)
                    HttpResult = App.GetLastCallResult();
                else
                    HttpResult = App.GetLastCallResult().Substring(0, HttpResultBufferLen);
            }
        }

        public void UpdateArtikel(int InterfaceID, string Host, int Port, string Secret, string Json, out int HttpStatus, out string HttpResult, int HttpResultBufferLen)
        {
            HttpStatus = 501; HttpResult = "InterfaceID ungültig.";
            if (InterfaceID == 1)
            {
                SCAPIClient App = new SCAPIClient(new ScApiClientIXRINEX(Host, Port, Secret));
                // Same flow as InsertArtikel; only the operation asked of SCAPIClient differs.
                App.UpdateArtikel(Json);
                HttpStatus = App.GetLastHttpStatusCode();
                if (HttpResultBufferLen > App.GetLastCallResult().Length)
                    HttpResult = App.GetLastCallResult();
                else
                    HttpResult = App.GetLastCallResult().Substring(0, HttpResultBufferLen);
            }
        }

        public void DeleteArtikel(int InterfaceID, string Host, int Port, string Secret, string Json, out int HttpStatus, out string HttpResult, int HttpResultBufferLen)
        {
            HttpStatus = 501; HttpResult = "InterfaceID ungültig.";
            if (InterfaceID == 1)
            {
                SCAPIClient App = new SCAPIClient(new ScApiClientIXRINEX(Host, Port, Secret));
                // Same flow as InsertArtikel, using the delete verb and endpoint.
                App.DeleteArtikel(Json);
                HttpStatus = App.GetLastHttpStatusCode();
                if (HttpResultBufferLen > App.GetLastCallResult().Length)
                    HttpResult = App.GetLastCallResult();
                else
                    HttpResult = App.GetLastCallResult().Substring(0, HttpResultBufferLen);
            }
        }
    }

    /// <summary>
    /// Supplies the service details SCAPIClient asks for: URIs under Host/api/v1/, a raw
    /// Authorization header built from Secret, and no bearer token.
    /// </summary>
    class ScApiClientIXRINEX : ISCAPIClient
    {
        private string Host = "";
        private int Port = 0;
        private string Secret = "";

        public ScApiClientIXRINEX(string Host, int Port, string Secret)
        {
            this.Host = Host;
            this.Port = Port;
            this.Secret = Secret;
        }


        private string BaseUri()
        {
            if(Port == 0)
                return string.Format("{0}/api/v1/", Host);
            return string.Format("{0}:{1}/api/v1/", Host, Port);
        }

        #region ISCAPIClient Members

        /// <summary>
        /// Returning null makes GetClient skip the Bearer authorization header.
        /// </summary>
        public string AuthToken()
        {
            return null;
        }

        /// <summary>
        /// Name and value are joined by a tab, which GetClient splits on; if Secret itself contains
        /// a tab the split yields more than two parts and no header is sent.
        /// </summary>
        public string AuthHeader()
        {
            return string.Format("Authorization\t{0}", Secret);
        }

        public string InsertArtikelMethod()
        {
            return "POST";
        }

        public string InsertArtikelEndpoint()
        {
            return string.Format("{0}artikel/update",BaseUri());
        }

        /// <summary>
        /// Update reuses the insert verb and endpoint, so both go as POST to artikel/update.
        /// </summary>
        public string UpdateArtikelMethod()
        {
            return InsertArtikelMethod();
        }

        public string UpdateArtikelEndpoint()
        {
            return InsertArtikelEndpoint();
        }

        public string DeleteArtikelMethod()
        {
            return "DELETE";
        }

        public string DeleteArtikelEndpoint()
        {
            return string.Format("{0}artikel/delete",BaseUri());
        }
        #endregion
    }

    /// <summary>
    /// Drives one HTTP call per operation using the verb, endpoint and auth data from an
    /// ISCAPIClient. It keeps only the outcome of the most recent call for the Get methods.
    /// </summary>
    public class SCAPIClient
    {
        ISCAPIClient ApiClient;

        /// <summary>
        /// Before any call the state reads as 200 with an empty result.
        /// </summary>
        private HttpStatusCode LastHttpStatusCode = HttpStatusCode.OK;
        private string LastCallResult = "";

        public SCAPIClient(ISCAPIClient ApiClient)
        {
            this.ApiClient = ApiClient;
        }

        public int GetLastHttpStatusCode()
        {
            return (int)LastHttpStatusCode;
        }

        public string GetLastCallResult()
        {
            return LastCallResult;
        }

        /// <summary>
        /// Builds a new HttpClient per call, adding a Bearer header only for a non-empty token and
        /// a custom header only when AuthHeader splits into exactly two parts. On success it resets
        /// the last state to OK and empty. If any step throws, for example a Uri that does not
        /// parse, it records 500 with the exception message and returns null, which MakeApiCall
        /// treats as the end of the call.
        /// </summary>
        private HttpClient GetClient(string Uri)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(Uri);

                if (!string.IsNullOrEmpty(ApiClient.AuthToken()))
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ApiClient.AuthToken());

                if (!string.IsNullOrEmpty(ApiClient.AuthHeader()))
                {
                    string[] header = ApiClient.AuthHeader().Split('\t');
                    if(header.Length == 2)
                        client.DefaultRequestHeaders.Add(header[0],header[1]);
                }

                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                LastHttpStatusCode = HttpStatusCode.OK;
                LastCallResult = "";

                return client;
            }
            catch(Exception Ex)
            {
                LastHttpStatusCode = HttpStatusCode.InternalServerError;
                LastCallResult = Ex.Message;
            }
            
            return null;

        }

        /// <summary>
        /// Matching ignores case; any verb other than these four falls back to GET.
        /// </summary>
        private HttpMethod GetHttpMethodFromString(string method)
        {
            switch(method.ToUpper())
            {
                case "GET":
                    return HttpMethod.Get;
                case "POST":
                    return HttpMethod.Post;
                case "PUT":
                    return HttpMethod.Put;
                case "DELETE":
                    return HttpMethod.Delete;
            }
            return HttpMethod.Get;
        }


        /// <summary>
        /// Sends json as a UTF-8 application/json body and blocks on the result. Any response
        /// status, success or not, is stored as returned along with its body text. Exceptions from
        /// sending or reading become status 500 with the message; because .Result is used, that is
        /// the message of the wrapping AggregateException.
        /// </summary>
        private void MakeApiCall(HttpMethod method, string Uri, string json)
        {
            try
            {
                HttpClient client = GetClient(Uri);
                if (client == null)
                    return;

                // The endpoint given to GetClient is the whole request URI, so the request targets
                // BaseAddress directly.
                HttpRequestMessage message = new HttpRequestMessage(method, client.BaseAddress);
                message.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                HttpResponseMessage response = client.SendAsync(message).Result;
                LastHttpStatusCode = response.StatusCode;

                LastCallResult = response.Content.ReadAsStringAsync().Result;
            }
            catch(Exception Ex)
            {
                LastHttpStatusCode = HttpStatusCode.InternalServerError;
                LastCallResult = Ex.Message;
            }

        }


        /// <summary>
        /// Each public operation resolves verb and endpoint from ApiClient and leaves its outcome
        /// in the Get methods.
        /// </summary>
        public void InsertArtikel(string Json)
        {
            MakeApiCall(GetHttpMethodFromString(ApiClient.InsertArtikelMethod()), ApiClient.InsertArtikelEndpoint(), Json);
        }

        public void UpdateArtikel(string Json)
        {
            MakeApiCall(GetHttpMethodFromString(ApiClient.UpdateArtikelMethod()), ApiClient.UpdateArtikelEndpoint(), Json);
        }

        public void DeleteArtikel(string Json)
        {
            MakeApiCall(GetHttpMethodFromString(ApiClient.DeleteArtikelMethod()), ApiClient.DeleteArtikelEndpoint(), Json);
        }

    }

}
