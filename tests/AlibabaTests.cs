/*
 * Exercises a single-threaded work queue, an HTTP DNS lookup helper and an RPC HTTP transport
 * against an in-process echo server. The runner is a shared singleton and the proxy is a static
 * setting, so tests change process-wide state. WhileRunnerIsBlocked shows that a lookup or a call
 * depends on the runner: it parks the runner on a gate, starts the work, checks that it has not
 * finished, then opens the gate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AliPDNS;
using Alibaba.pdns;
using BraroNia.RPC;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class AlibabaTests
    {
        [Fact]
        public async Task RunnerRunsDelegatesInOrderOnOneThreadAndCarriesExceptions()
        {
            var runner = NoMainThreadRunner.Instance;
            runner.Init();
            var order = new List<int>();
            // All five delegates are queued before any is awaited, and order is a plain list, so
            // the test also relies on them never running at the same time.
            var threads = await Task.WhenAll(Enumerable.Range(0, 5).Select(i => runner.RunAsync(() =>
            {
                order.Add(i);
                return Environment.CurrentManagedThreadId;
            })));

            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, order);
            Assert.Single(threads.Distinct());
            Assert.NotEqual(Environment.CurrentManagedThreadId, threads[0]);
            // An exception from a delegate reaches the awaiting caller with its type and message,
            // and the next call shows that the runner still serves work.
            var failure = await Assert.ThrowsAsync<InvalidOperationException>(() => runner.RunAsync<int>(() => throw new InvalidOperationException("boom")));
            Assert.Equal("boom", failure.Message);
            Assert.Equal(7, await runner.RunAsync(() => 7));
        }

        [Fact]
        public void HttpDnsIsSupportedOnTheDevice()
        {
            Assert.True(AlipdnsHelper.IsSupportedPDNS);
        }

        [Fact]
        public async Task LookupRunsOnTheRunnersQueue()
        {
            // Resolving localhost has to wait while the runner is blocked, so the lookup goes
            // through the runner's queue before it yields 127.0.0.1.
            var lookup = WhileRunnerIsBlocked(() => AlipdnsHelper.getIPsV4ByHost("localhost"));
            Assert.Contains("127.0.0.1", await lookup);
        }

        [Fact]
        public async Task TransportPostsUnderTheServerUrlAndRaisesErrorStatus()
        {
            using var server = new EchoServer();
            var transport = new RPCClient(server.Url + "rpc/").Client;

            // A string body is posted as application/json; the doubled braces in the interpolated
            // string give the literal JSON body.
            Assert.Equal($"POST /rpc/echo application/json {{\"a\":1}}", await Read(transport.Call("echo", "{\"a\":1}", 5000)));
            var payload = new MemoryStream(Encoding.UTF8.GetBytes("raw"));
            Assert.Equal("POST /rpc/echo application/octet-stream raw", await Read(transport.Call("echo", payload, 0)));
            // A non-success status becomes RPCHttpRequestException, which carries the status (409
            // here) and the response body.
            var error = await Assert.ThrowsAsync<RPCHttpRequestException>(() => transport.Call("fail", "{}", 5000));
            Assert.Equal(HttpStatusCode.Conflict, error.StatusCode);
            Assert.Equal("boom", error.Body);
            // The server address keeps only the scheme, host and port, without the rpc path or the
            // trailing slash.
            Assert.Equal(server.Url.TrimEnd('/'), transport.GetServerAddress());
        }

        [Fact]
        public async Task TransportUsesTheGlobalProxyWhenGivenNone()
        {
            using var server = new EchoServer();
            // The proxy is the echo server itself. A proxied request carries the absolute URL in
            // its request line, so a RawUrl holding the full localhost URL shows that the global
            // proxy was used.
            RPCClient.GlobalProxy = new WebProxy(server.Url);
            try
            {
                var transport = new RPCClient($"http://localhost:{server.Port}/").Client;
                Assert.Equal($"POST http://localhost:{server.Port}/echo application/json {{}}", await Read(transport.Call("echo", "{}", 5000)));
            }
            finally
            {
                RPCClient.GlobalProxy = null;
            }
        }

        [Fact]
        public async Task TransportResolvesHostNamesThroughSafeDnsResolver()
        {
            using var server = new EchoServer();
            var transport = new RPCClient($"http://localhost:{server.Port}/").Client;
            // The URL names a host rather than an address, and the call stalls while the runner is
            // blocked, so host resolution passes through the runner.
            var call = WhileRunnerIsBlocked(() => transport.Call("echo", "{}", 5000));
            Assert.Equal("POST /echo application/json {}", await Read(call));
        }

        /// <summary>
        /// Starts the work while the runner is busy, sees it wait for the runner, then frees it.
        /// </summary>
        internal static Task<T> WhileRunnerIsBlocked<T>(Func<Task<T>> work)
        {
            var gate = new ManualResetEventSlim();
            NoMainThreadRunner.Instance.Init();
            NoMainThreadRunner.Instance.RunAsync(() => gate.Wait(10000));
            var task = work();
            // The 300 ms pause lets work that does not need the runner finish, so the next
            // assertion would catch it.
            Thread.Sleep(300);
            Assert.False(task.IsCompleted);
            gate.Set();
            return task;
        }

        internal static async Task<string> Read(Task<Stream> body)
        {
            return await new StreamReader(await body).ReadToEndAsync();
        }

        internal static int FreePort()
        {
            // Port 0 makes the OS pick an unused loopback port; the probe stops at once so that
            // HttpListener can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Answers each request with its method, URL, content type and body; a path ending in
        /// "fail" gets 409 "boom".
        /// </summary>
        private sealed class EchoServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();

            public EchoServer()
            {
                Port = FreePort();
                listener.Prefixes.Add(Url);
                listener.Prefixes.Add($"http://localhost:{Port}/");
                listener.Start();
                Task.Run(Serve);
            }

            public int Port { get; }

            public string Url => $"http://127.0.0.1:{Port}/";

            public void Dispose() => listener.Close();

            private async Task Serve()
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    var request = context.Request;
                    var body = new StreamReader(request.InputStream).ReadToEnd();
                    // Any path ending in fail, such as /rpc/fail, gets 409 with the body boom.
                    var fail = request.RawUrl.EndsWith("fail");
                    context.Response.StatusCode = fail ? 409 : 200;
                    var answer = Encoding.UTF8.GetBytes(fail ? "boom" : $"{request.HttpMethod} {request.RawUrl} {request.ContentType} {body}");
                    context.Response.OutputStream.Write(answer);
                    context.Response.Close();
                }
            }
        }
    }
}
