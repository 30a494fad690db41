using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Backend;
using BraroNia.RPC;
using BraroNia.Services.Accounts.Sdk;
using Generated.LanreVio;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The one SDK of the test run, started as a game starts it, pointed at the backend stand-in
    /// through RPCClient.GlobalProxy and at a temporary data folder.
    /// </summary>
    public sealed class SdkFixture
    {
        public SdkFixture()
        {
            GetSdkBeforeStart = Record.Exception(() => BraroNiaService.GetSdk());
            var port = AlibabaTests.FreePort();
            Backend = new BackendServer(port);
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            Application.identifier = "com.braronia.zhmr.huawei";
            Application.version = "2.3.4";
            RPCClient.GlobalProxy = new WebProxy($"http://127.0.0.1:{port}");
            var cacheFile = Path.Combine(Application.persistentDataPath, "braronia_cache.json");
            File.WriteAllText(cacheFile, "{");
            FailedStart = Record.Exception(() => BraroNiaService.Bootstrap(SystemLanguage.ChineseSimplified, true).GetAwaiter().GetResult());
            File.Delete(cacheFile);
            Sdk = BraroNiaService.Bootstrap(SystemLanguage.ChineseSimplified, true).Result
                .AddAccountsIntegration().AddPaymentIntegration().AddMailIntegration().ArenaIntegration()
                .AddAgreementIntegration().AddCloudSaveIntegration();
            RPCClient.GlobalProxy = null;
            AccountSdkController.ShowLoadingTransformParent = new GameObject("Canvas").transform;
        }

        public Exception GetSdkBeforeStart { get; }

        /// <summary>
        /// What a start that failed to initialize, on a cache file cut short, threw.
        /// </summary>
        public Exception FailedStart { get; }

        public BackendServer Backend { get; }

        public BraroNiaService Sdk { get; }

        /// <summary>
        /// What the action prints on the console.
        /// </summary>
        public static async Task<string> Printed(Func<Task> action)
        {
            var console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                await action();
            }
            finally
            {
                Console.SetOut(console);
            }

            return printed.ToString();
        }
    }

    [CollectionDefinition("sdk")]
    public class SdkCollection : ICollectionFixture<SdkFixture>
    {
    }
}
