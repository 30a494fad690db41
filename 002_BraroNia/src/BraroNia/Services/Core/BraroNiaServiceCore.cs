using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using BraroNia.RPC;
using CoreKit.Config;
using Newtonsoft.Json;
using UnityEngine;

namespace BraroNia.Services.Core
{
    /// <summary>
    /// What every SDK service shares: the RPC client on the endpoint, the request context, the local
    /// cache and the web view.
    /// </summary>
    public class BraroNiaServiceCore
    {
        public BraroNiaServiceCore(string endpoint, string language, GameConfig config)
        {
            Client = new RPCClient(endpoint);
            Context = new ServiceContext { GameLang = language };
        }

        public RPCClient Client { get; }

        public ServiceContext Context { get; }

        /// <summary>
        /// Null until EnsureInitialized has loaded it.
        /// </summary>
        public ServiceCache Cache { get; private set; }

        public WebViewClient WebViewClient { get; } = new WebViewClient();

        public Task EnsureInitialized()
        {
            Cache ??= ServiceCache.Load();
            return Task.CompletedTask;
        }
    }

    public class ServiceContext
    {
        public string GameLang { get; set; }

        /// <summary>
        /// Puts the context, the language, into the client's default headers.
        /// </summary>
        public HttpClient PrepareHttpClient(HttpClient client)
        {
            client.DefaultRequestHeaders.Add("X-Game-Lang", GameLang);
            return client;
        }
    }

    /// <summary>
    /// What the SDK remembers between runs, kept as JSON under Application.persistentDataPath.
    /// </summary>
    public class ServiceCache
    {
        private static string FilePath => Path.Combine(Application.persistentDataPath, "braronia_cache.json");

        public string LastLoginSuccessAccount { get; set; }

        public string LastLoginSuccessPassword { get; set; }

        /// <summary>
        /// The remembered accounts, most recent first.
        /// </summary>
        public List<string> Accounts { get; set; } = new List<string>();

        public static ServiceCache Load()
        {
            return File.Exists(FilePath) ? JsonConvert.DeserializeObject<ServiceCache>(File.ReadAllText(FilePath)) : new ServiceCache();
        }

        public void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this));
        }
    }

    public class WebViewClient
    {
        public void Open(string url)
        {
            Application.OpenURL(url);
        }
    }
}
