/*
 * Fetches the privacy policy's address with a GET on the base URL plus a fixed path, and returns
 * the reply's url field.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace BraroNia.Agreement.V1
{
    public class AgreementClient
    {
        public const string PrivacyPolicyPath = "agreement/v1/privacy-policy";

        public AgreementClient(string baseUrl, HttpClient httpClient)
        {
            BaseUrl = baseUrl;
            HttpClient = httpClient;
        }

        public string BaseUrl { get; }

        public HttpClient HttpClient { get; }

        /// <summary>
        /// The privacy policy's address, from the backend.
        /// </summary>
        public async Task<string> GetPrivacyPolicyUrl()
        {
            // The path is appended with no separator, so BaseUrl must end with a slash.
            var json = await HttpClient.GetStringAsync(BaseUrl + PrivacyPolicyPath);
            // A reply without url gives null, and text that is not a JSON object throws.
            return (string)JObject.Parse(json)["url"];
        }
    }
}
