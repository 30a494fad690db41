/*
 * A single shared SDK object is built once by the static Bootstrap methods, which pick a gateway,
 * construct the core and wait for it to initialize. GetSdk then hands out that instance. The
 * Add*Integration methods each create one feature client on top of the core's HTTP client or the
 * prepared _httpClient, and return the same object so calls can be chained. Cloud save follows
 * account login and logout events to set or clear its credentials.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UniRx;
using System.Net.Http.Headers;
using BraroNia.Services.Core;
using BraroNia.Arena.V2;

namespace Generated.LanreVio
{
    using BraroNia.Services.Accounts;
    using Newtonsoft.Json;
    using System.Net.Http;
    using BraroNia.RPC;
    using BraroNia.Services.Accounts.Features;
    using UnityEngine;
    using CoreKit.Config;

    public class BraroNiaService
    {
        public BraroNia.Services.Accounts.AccountSdk Accounts;
        public Payment Payment;
        public Mail Mail;
        public ArenaClient Arena;
        public BraroNiaServiceCore Core;
        internal GameConfig Config;
        /// <summary>
        /// Built from the core client by Context.PrepareHttpClient with a 10-second timeout.
        /// Payment and Mail share it, so headers set through AddContext reach both of them.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// The one process-wide instance. _Bootstrap sets it, failed initialization clears it, and
        /// GetSdk reads it.
        /// </summary>
        static BraroNiaService Sdk;
        public CloudSaveClient CloudSave;
        public BraroNia.Agreement.V1.AgreementClient Agreement;

        public BraroNiaService AddAccountsIntegration(Action<AccountSdkConfigBuilder> buildOptions)
        {
            // The builder callback gets this.Config and returns the config passed to the account
            // SDK. Calling this again replaces Accounts.
            Accounts = AccountSdk.Bootstrap(new AccountSdkConfig() { Core = this.Core, Config = AccountSdkConfigBuilder.Build(this.Config, buildOptions) });
            return this;
        }

        public BraroNiaService AddAccountsIntegration()
        {
            this.Accounts = AccountSdk.Bootstrap(new AccountSdkConfig() { Core = this.Core, Config = this.Config });
            return this;
        }

        public BraroNiaService AddPaymentIntegration(bool disableLoadingScreen = false)
        {
            // Needs the constructor to have run, since _httpClient is set only there.
            Payment = new Payment(_httpClient, disableLoadingScreen);
            return this;
        }

        public BraroNiaService AddMailIntegration()
        {
            Mail = new Mail(_httpClient);
            return this;
        }

        public BraroNiaService ArenaIntegration()
        {
            // Uses an empty base string and the core client's HttpClient directly, not
            // _httpClient.
            this.Arena = new ArenaClient("", this.Core.Client.Client.AsHttpClient());
            return this;
        }

        /// <summary>
        /// Private, so instances come only from _Bootstrap. Config is assigned first because the
        /// Core constructor reads this.Config, and _httpClient comes after Core because it is
        /// prepared from Core's client. Each construction calls the RPC client's global certificate
        /// validation installer.
        /// </summary>
        BraroNiaService(string endpoint, GameConfig config, string language)
        {
            this.Config = config;
            Core = new(endpoint,language , this.Config);
            _httpClient = Core.Context.PrepareHttpClient(Core.Client.Client.AsHttpClient());
            _httpClient.Timeout = TimeSpan.FromSeconds(10);
            BraroNia.RPC.RPCClient.InstallGlobalStrictBraroniaCertificateValidation();
        }

        public BraroNiaService SwitchCoreLanguage(SystemLanguage language)
        {
            // Writes the enum's name into the shared context, so SystemLanguage.English becomes
            // "English".
            this.Core.Context.GameLang = language.ToString();
            return this;
        }

        public void AddContext(string key, string value)
        {
            // Removing before adding makes this a replace: AddContext("k","1") then
            // AddContext("k","2") leaves only "2", whereas Add alone would keep both values under
            // "k".
            _httpClient.DefaultRequestHeaders.Remove(key);
            _httpClient.DefaultRequestHeaders.Add(key, value);
        }

        /// <summary>
        /// Changes the caller's settings in place. Calling it twice on the same settings adds each
        /// converter twice.
        /// </summary>
        public static void AddEssentialConverters(Newtonsoft.Json.JsonSerializerSettings settings)
        {
            settings.Converters.Add(new LongToStringConverter());
            settings.Converters.Add(new NumericDictionaryConverter());
        }

        public static BraroNiaService GetSdk()
        {
            // Logs and throws when no instance exists, which includes the state after a failed
            // initialization cleared Sdk.
            if (Sdk == null)
            {
                UnityEngine.Debug.LogError("先调用初始化");
                throw new System.Exception("先调用初始化");
            }
            return Sdk;
        }

        static Task<BraroNiaService> _Bootstrap(GameConfig config, SystemLanguage language, bool isTestUid = false)
        {
            // Converts the enum to its name and defers to the string overload.
            return _Bootstrap(config, language.ToString(), isTestUid);
        }

        static async Task<BraroNiaService> _Bootstrap(GameConfig config, string language, bool isTestUid = false)
        {
            if (Sdk != null)
            {
                // An existing instance is returned as is, so config, language and isTestUid passed
                // on later calls are ignored.
                return Sdk;
            }
            // Sdk is assigned before EnsureInitialized completes. A Bootstrap call made during
            // that await gets this same instance, possibly before initialization has finished.
            // isTestUid chooses the staging gateway over production. A failed initialization
            // clears Sdk again, so a later Bootstrap starts over.
            Sdk = new(isTestUid ? "http://gateway.staging.example" : "https://api.production.example", config, language);
            try
            {
                await Sdk.Core.EnsureInitialized();
            }
            catch
            {
                Sdk = null;
                throw;
            }
            return Sdk;
        }

        public static async Task<BraroNiaService> Bootstrap(SystemLanguage language, bool isTestUid = false)
        {
           // Takes its config from SdkConfigManager.gameConfig.
           return await _Bootstrap(SdkConfigManager.gameConfig, language, isTestUid);
        }

        public static async Task<BraroNiaService> Bootstrap(string src, SystemLanguage language)
        {
            // Parses the config from src and always uses the production gateway, because isTestUid
            // is fixed to false.
            return await _Bootstrap(BraroNia.Services.Core.ConfigManager.From(src), language, false);
        }

        public BraroNiaService AddCloudSaveIntegration()
        {
            // Channel and version are set once here, while per-user values arrive later through
            // the login handler.
            this.CloudSave = new CloudSaveClient("",this.Core);
            this.CloudSave.SetChannelName(GetChannelNameByPackageName());
            this.CloudSave.SetGameVersion(Application.version);
            // Every call adds the handlers again, so calling this twice makes each login or logout
            // run them twice. The handlers read this.CloudSave when the event fires, so they act
            // on the latest client.
            BraroNia.Services.Accounts.Sdk.SdkEvents.LoginResultAction += this.CloudSave_OnLoginResult;
            BraroNia.Services.Accounts.Sdk.SdkEvents.LogoutAction += this.CloudSave_OnLogout;
            return this;
        }

        void CloudSave_OnLogout(bool obj)
        {
            // The bool argument is not used, and any logout event clears the cloud save state.
            this.CloudSave.ClearState();
        }


        /// <summary>
        /// Maps the installed package identifier to a channel name, and several identifiers share
        /// one name. An identifier not listed logs a warning and falls back to the same name as the
        /// first two cases.
        /// </summary>
        string GetChannelNameByPackageName()
        {
            string identifier = UnityEngine.Application.identifier;
            string channelName = "";
            switch (identifier)
            {
                case "com.braronia.zhmr.yw":
                case "com.braronia.zhmr.byd":
                    channelName = "TapTap";
                    break;
                case "com.braronia.zhmr.huawei":
                    channelName = "HuaWei";
                    break;
                case "com.braronia.zhmr.aligames":
                    channelName = "UC";
                    break;
                case "com.braronia.zhmr.bilibili":
                    channelName = "Biligame";
                    break;
                case "com.tencent.tmgp.zhmr":
                    channelName = "YYB";
                    break;
                case "com.braronia.zhmr.m4399":
                    channelName = "_4399hezi";
                    break;
                case "com.braronia.zhmr.mi":
                    channelName = "Xiaomi";
                    break;
                case "com.braronia.zhmr.nearme.gamecenter":
                    channelName = "OPPO";
                    break;
                case "com.braronia.zhmr.vivo":
                    channelName = "VIVO";
                    break;
                case "com.braronia.zhmr.mz":
                    channelName = "MeiZu";
                    break;
                case "com.braronia.zhmr.jinli":
                    channelName = "JinLi";
                    break;
                case "com.braronia.zhmr.coolpad":
                    channelName = "CoolPad";
                    break;
                case "com.braronia.zhmr.lenovo":
                    channelName = "Lenovo";
                    break;
                case "com.braronia.zhmr.nubia":
                    channelName = "Nubiya";
                    break;
                case "zhmr.game.tv.huawei":
                    channelName = "HuaWeiTv";
                    break;
                case "zhmr.game.car.huawei":
                    channelName = "huawei_car";
                    break;
                case "zhmr.game.bmcar.huawei":
                    channelName = "huawei_bmw_car";
                    break;
                case "com.braronia.zhmr.honor":
                    channelName = "honor";
                    break;
                default:
                    UnityEngine.Debug.LogWarning("未找到对应的渠道名称，使用默认渠道名称TapTap");
                    channelName = "TapTap";
                    break;
            }
            return channelName;
        }




        void CloudSave_OnLoginResult(IResult<BraroNia.Services.Accounts.Sdk.AccountSuccessResult, Failure<BraroNia.Services.Accounts.Sdk.AccountFailResult>> ret)
        {
            // Only a successful login updates cloud save. A failed one leaves any earlier host,
            // token and uid in place.
            if (ret.IsOk())
            {
                // Host, token and user id come from the current account state, not from ret, so
                // that state must already hold the logged-in user when this event fires.
                this.CloudSave.SetOverrideUrl(BraroNia.Services.Accounts.Sdk.AccountStateManager.Instance.State.User.LegacyGateway.Host);
                this.CloudSave.SetToken(BraroNia.Services.Accounts.Sdk.AccountStateManager.Instance.State.User.LegacyGateway.Token);
                this.CloudSave.SetUid(BraroNia.Services.Accounts.Sdk.AccountStateManager.Instance.State.User.Id.ToString());
                this.CloudSave.SetDeviceId(BraroNia.Services.Core.NativeAdapter.GetUniqueId());
            }
        }

        public BraroNiaService AddAgreementIntegration()
        {
            // The Agreement client is built with an empty base string on the core's HttpClient. It
            // is then handed, with the core's web view client, to the shared privacy view manager.
            this.Agreement = new ("",this.Core.Client.Client.AsHttpClient());
            BraroNia.Privacy.PrivacyViewManager.Instance.SetCommonHttpClient(this.Agreement);
            BraroNia.Privacy.PrivacyViewManager.Instance.SetWebClient(this.Core.WebViewClient);
            return this;
        }

    }

}
