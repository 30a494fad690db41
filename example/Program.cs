/*
 * Runs the SDK outside the engine. It checks the arguments, sets the engine's application values,
 * runs the SDK's load-time initializers by reflection, and bootstraps the service with every
 * integration. It then fills in the login screen and clicks its button. A TaskCompletionSource
 * turns the login event into an awaitable result, which decides the printed message and the exit
 * code.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Alibaba.pdns;
using BraroNia.RPC;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Sdk.UI;
using Generated.LanreVio;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Does the host's part, what the engine and the game do before the SDK's own code runs, then
    /// signs in through the login screen: dotnet run --project example -- BACKEND_URL ACCOUNT PASSWORD
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("Usage: dotnet run --project example -- BACKEND_URL ACCOUNT PASSWORD");
                return 2;
            }

            Application.identifier = "com.braronia.zhmr.yw";
            Application.version = "1.0.0";
            // A fresh temporary directory is made each run, so nothing kept from an earlier run is
            // read.
            Application.persistentDataPath = Directory.CreateTempSubdirectory("braronia-example-").FullName;
            var sdkAssemblies = new[] { typeof(AlipdnsHelper).Assembly, typeof(BraroNiaService).Assembly, typeof(AccountLoginView).Assembly };
            // Every static method marked RuntimeInitializeOnLoadMethod in the three assemblies is
            // invoked with no arguments, in reflection order, as the engine would do at startup.
            foreach (var method in sdkAssemblies.SelectMany(assembly => assembly.GetTypes())
                         .SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                         .Where(method => method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))))
            {
                method.Invoke(null, null);
            }

            // The backend URL becomes a proxy, not a base address.
            RPCClient.GlobalProxy = new WebProxy(args[0]);
            var sdk = (await BraroNiaService.Bootstrap(SystemLanguage.ChineseSimplified, isTestUid: true))
                .AddAccountsIntegration().AddPaymentIntegration().AddMailIntegration().ArenaIntegration()
                .AddAgreementIntegration().AddCloudSaveIntegration();

            var canvas = new GameObject("Canvas");
            AccountSdkController.ShowLoadingTransformParent = canvas.transform;
            var signedIn = new TaskCompletionSource<bool>();
            // The handler is subscribed before the click, so a result raised during the click is
            // not missed, and TrySetResult keeps only the first result.
            SdkEvents.LoginResultAction += result => signedIn.TrySetResult(result.IsOk());
            var view = Prefabs.LoginView();
            view.ShowView();
            view.AccountInputField.text = args[1];
            view.PasswordInputField.text = args[2];
            view.PrivacyPolicyToggle.isOn = true;
            view.LoginBtn.onClick.Invoke();

            // If no login result is ever raised, this waits forever.
            var ok = await signedIn.Task;
            Console.WriteLine(ok
                ? $"Signed in: user {AccountStateManager.Instance.State.User.Id}"
                : $"Not signed in: {canvas.transform.Find("Msg").GetComponent<Text>().text}");
            // The cloud save values are printed whether or not the sign-in succeeded.
            var cloudSave = sdk.CloudSave;
            Console.WriteLine($"Cloud save: channel {cloudSave.ChannelName}, version {cloudSave.GameVersion}, gateway {cloudSave.OverrideUrl}, " +
                              $"token {cloudSave.Token}, uid {cloudSave.Uid}, device {cloudSave.DeviceId}");
            return ok ? 0 : 1;
        }
    }
}
