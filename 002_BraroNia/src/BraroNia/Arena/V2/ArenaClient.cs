using System.Net.Http;

namespace BraroNia.Arena.V2
{
    public class ArenaClient
    {
        public ArenaClient(string baseUrl, HttpClient httpClient)
        {
            BaseUrl = baseUrl;
            HttpClient = httpClient;
        }

        public string BaseUrl { get; }

        public HttpClient HttpClient { get; }
    }

    /// <summary>
    /// The API sends these as numbers; the contract names none of them.
    /// </summary>
    public enum SubmitEventType
    {
    }

    public enum ReportType
    {
    }
}
