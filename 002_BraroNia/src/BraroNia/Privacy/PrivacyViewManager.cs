using System.Threading.Tasks;
using BraroNia.Agreement.V1;
using BraroNia.Services.Core;

namespace BraroNia.Privacy
{
    /// <summary>
    /// Shows the privacy policy: its address comes from the agreement client and opens in the web client.
    /// </summary>
    public class PrivacyViewManager
    {
        private AgreementClient agreementClient;
        private WebViewClient webClient;

        public static PrivacyViewManager Instance { get; } = new PrivacyViewManager();

        public void SetCommonHttpClient(AgreementClient client)
        {
            agreementClient = client;
        }

        public void SetWebClient(WebViewClient client)
        {
            webClient = client;
        }

        public async Task ShowPrivacyPolicy()
        {
            webClient.Open(await agreementClient.GetPrivacyPolicyUrl());
        }
    }
}
