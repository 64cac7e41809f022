/*
 * Declares string accessors for an auth token and header and, for each article operation, an HTTP
 * method and an endpoint.
 */
namespace DalveTo
{
    public interface ISCAPIClient
    {
        string AuthToken();
        string AuthHeader();
        string InsertArtikelMethod();
        string InsertArtikelEndpoint();
        string UpdateArtikelMethod();
        string UpdateArtikelEndpoint();
        string DeleteArtikelMethod();
        string DeleteArtikelEndpoint();
    }
}
