// Stand-in for the shop's article REST API that ValreZaApiClient (InterfaceID 1) calls. On 127.0.0.1,
// articles kept in memory by their "id":
//   POST   /api/v1/artikel/update  stores each article of the body (one object or an array), 200
//   DELETE /api/v1/artikel/delete  removes the articles named by "id", 200; 404 when an id is unknown
//   401 when the Authorization header is not the secret, 400 when the body is not JSON articles with an "id".
namespace StandIns
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.Json;

    public static class ArticleApi
    {
        public static void Run(int port, string secret)
        {
            Dictionary<string, string> articles = new Dictionary<string, string>();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                int status;
                string answer;
                if (request.Headers["Authorization"] != secret)
                    (status, answer) = (401, "{\"fehler\":\"nicht berechtigt\"}");
                else if (!TryReadArticles(body, out List<JsonElement> list))
                    (status, answer) = (400, "{\"fehler\":\"JSON Artikel mit \\\"id\\\" erwartet\"}");
                else
                {
                    List<string> ids = list.Select(a => a.GetProperty("id").ToString()).ToList();
                    string path = request.Url.AbsolutePath;
                    if (request.HttpMethod == "POST" && path == "/api/v1/artikel/update")
                    {
                        for (int i = 0; i < ids.Count; i++)
                            articles[ids[i]] = list[i].GetRawText();
                        (status, answer) = (200, JsonSerializer.Serialize(new { gespeichert = ids }));
                    }
                    else if (request.HttpMethod == "DELETE" && path == "/api/v1/artikel/delete")
                    {
                        List<string> unknown = ids.Where(id => !articles.ContainsKey(id)).ToList();
                        if (unknown.Count > 0)
                            (status, answer) = (404, JsonSerializer.Serialize(new { unbekannt = unknown }));
                        else
                        {
                            ids.ForEach(id => articles.Remove(id));
                            (status, answer) = (200, JsonSerializer.Serialize(new { geloescht = ids }));
                        }
                    }
                    else
                        (status, answer) = (404, "{\"fehler\":\"unbekannter Endpunkt\"}");
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static bool TryReadArticles(string body, out List<JsonElement> list)
        {
            list = null;
            try
            {
                JsonElement root = JsonDocument.Parse(body).RootElement;
                list = root.ValueKind == JsonValueKind.Array ? root.EnumerateArray().ToList() : new List<JsonElement> { root };
                return list.Count > 0 && list.All(a => a.ValueKind == JsonValueKind.Object && a.TryGetProperty("id", out _));
            }
            catch (JsonException)
            {
                return false;
            }
        }
    }
}
