// Stand-in for the sign-in and agreement backend: a console program that answers the SDK's requests,
// proxied to it from any host, for the users listed in users.json beside it. Sessions, codes and
// changed emails live in memory only.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public sealed class BackendServer : IDisposable
    {
        private const string LoginPath = "accounts/login";
        private const string SendSmsCodePath = "accounts/send-sms-code";
        private const string SendEmailCodePath = "accounts/send-email-code";
        private const string ChangeEmailPath = "accounts/change-email";
        private const string PrivacyPolicyPath = "agreement/v1/privacy-policy";

        private readonly HttpListener listener = new HttpListener();
        private readonly List<User> users;
        private readonly ConcurrentDictionary<string, long> sessions = new ConcurrentDictionary<string, long>();

        public BackendServer(int port)
        {
            users = JsonConvert.DeserializeObject<List<User>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")));
            listener.Prefixes.Add($"http://+:{port}/");
            listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// The code last sent to each phone or email.
        /// </summary>
        public ConcurrentDictionary<string, string> Codes { get; } = new ConcurrentDictionary<string, string>();

        public NameValueCollection LastHeaders { get; private set; }

        public static void Main(string[] args)
        {
            using (new BackendServer(int.Parse(args[0])))
            {
                Console.WriteLine($"Backend stand-in listening on port {args[0]}");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose() => listener.Close();

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                LastHeaders = context.Request.Headers;
                var text = new StreamReader(context.Request.InputStream).ReadToEnd();
                int status;
                object answer;
                lock (users)
                {
                    (status, answer) = Handle(context.Request.Url, text.Length == 0 ? new JObject() : JObject.Parse(text));
                }

                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer)));
                context.Response.Close();
            }
        }

        private (int, object) Handle(Uri url, JObject body)
        {
            switch (url.AbsolutePath.TrimStart('/'))
            {
                case LoginPath:
                {
                    var account = (string)body["account"];
                    var user = users.Find(u => (u.Phone == account || u.Email == account) && u.Password == (string)body["password"]);
                    if (string.IsNullOrEmpty(account) || user == null)
                    {
                        return Error(401, 1, "Wrong account or password");
                    }

                    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                    sessions[token] = user.Id;
                    return (200, new { id = user.Id, email = user.Email, legacyGateway = new { host = $"http://{url.Host}/legacy/", token } });
                }
                case SendSmsCodePath:
                    return SendCode((string)body["phone"]);
                case SendEmailCodePath:
                    return SendCode((string)body["email"]);
                case ChangeEmailPath:
                {
                    if (!sessions.TryGetValue((string)body["token"] ?? "", out var id))
                    {
                        return Error(401, 2, "Not signed in");
                    }

                    var user = users.Find(u => u.Id == id);
                    var email = (string)body["email"] ?? "";
                    if (user.Password != (string)body["password"])
                    {
                        return Error(401, 1, "Wrong password");
                    }

                    if (!Codes.TryGetValue(email, out var code) || code != (string)body["code"])
                    {
                        return Error(400, 3, "Wrong verification code");
                    }

                    user.Email = email;
                    return (200, new { id, email });
                }
                case PrivacyPolicyPath:
                    return (200, new { url = $"http://{url.Host}/privacy-policy" });
                default:
                    return Error(404, 4, "No such call");
            }
        }

        private (int, object) SendCode(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return Error(400, 5, "No address to send the code to");
            }

            var code = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
            Codes[address] = code;
            Console.WriteLine($"Code for {address}: {code}");
            return (200, new { });
        }

        private static (int, object) Error(int status, int error, string msg) => (status, new { error, msg });

        private sealed class User
        {
            public long Id { get; set; }

            public string Phone { get; set; }

            public string Email { get; set; }

            public string Password { get; set; }
        }
    }
}
