/*
 * Sends RPC requests as HTTP POSTs through one HttpClient whose base address is the server URL.
 * When SafeDNSResolver reports OS support, the constructor builds a sockets handler with a
 * certificate check and, optionally, a connect callback that resolves hosts through
 * SafeDNSResolver; otherwise it uses a plain HttpClientHandler. Both public Call overloads pass
 * through the private Call, which adds a timeout token, and then realCall, which builds the
 * request and buffers the response. A request cancelled by the timeout comes back from realCall as
 * null and becomes a TimeoutException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BraroNia.RPC;
using UnityEngine;


namespace BraroNia.RPC
{
    class HttpRPCTransport : RPCTransport
    {
        private readonly string serverURL;

        internal readonly HttpClient InternalClient;
        internal string OverrideHost { get; set; }

        /// <summary>
        /// Replaces every default header sent with each request through InternalClient; AddHeader
        /// appends to the current set without clearing it.
        /// </summary>
        internal Dictionary<string, string> CustomHeaders
        {
            set
            {
                InternalClient.DefaultRequestHeaders.Clear();
                foreach (var kv in value)
                {
                    InternalClient.DefaultRequestHeaders.Add(kv.Key, kv.Value);
                }
            }
        }
        
        internal void AddHeader(string key,string value){
            InternalClient.DefaultRequestHeaders.Add(key, value);
        }

        internal X509CertificateCollection ClientCertificates
        {
            set
            {
                clientCertificates = value;
            }
        }
        /// <summary>
        /// Shared by all instances to choose among the addresses resolved for a host.
        /// </summary>
        static System.Random dnsPickerRand = new System.Random();
        private X509CertificateCollection clientCertificates;
        public HttpRPCTransport(string url, IWebProxy proxy, bool useCustomDNS, RPCClient.CertificateValidationPolicy certPolicy)
        {
            serverURL = url;
            IWebProxy effectiveProxy = null;

            // The constructor argument wins, then RPCClient.GlobalProxy; with neither, no proxy is
            // set on the handler.
            if (proxy != null)
            {
                effectiveProxy = proxy;
            }
            else if (RPCClient.GlobalProxy != null)
            {
                effectiveProxy = RPCClient.GlobalProxy;
            }
			
            if (!SafeDNSResolver.IsOSSupported())
            {
				Debug.Log("Turning off custom resolver due to compatibility issues");
				
                // On this path certPolicy and useCustomDNS are not applied, so the handler keeps
                // its default certificate checks and name resolution.
                var defaultHandler = new HttpClientHandler
                {
                    AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                };
                
                if (effectiveProxy != null)
                {
                    defaultHandler.Proxy = effectiveProxy;
                }

                InternalClient = new HttpClient(defaultHandler);

                InternalClient.BaseAddress = new Uri(serverURL);
                return;
            }
			

            var handler = new StandardSocketsHttpHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
            };

            if (effectiveProxy != null)
            {
                handler.Proxy = effectiveProxy;
            }

            switch (certPolicy)
            {
                case RPCClient.CertificateValidationPolicy.TrustAll:
                    // Accepts a server certificate only when the platform reports no SSL policy
                    // errors.
                    handler.SslOptions.RemoteCertificateValidationCallback =
                        (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                    break;
                case RPCClient.CertificateValidationPolicy.ValidateBraroNiaHosts:
                    handler.SslOptions.RemoteCertificateValidationCallback = RPCClient.GetStrictBraroniaCertificateValidationCallback();
                    break;
            }

            if (useCustomDNS)
            {
                handler.ConnectCallback = SocketConnectCallback;
            }
            InternalClient = new HttpClient(handler);
            InternalClient.BaseAddress = new Uri(serverURL);
        }
        public override async Task<Stream> Call(string path,string payload, int timeoutMS)
        {	
			using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(payload)))
			{
				// The stream is disposed only after the awaited call returns, by which time the
				// response has been fully buffered.
				return await Call(path, "application/json", ms, timeoutMS).ConfigureAwait(false);
			}
        }

        public override Task<Stream> Call(string path, Stream payload, int timeout)
        {
            return Call(path, "application/octet-stream", payload, timeout);
        }

        private async Task<Stream> Call(string path, string contentType, Stream payload, int timeout)
        {
            // The timeout is in milliseconds, so 5000 cancels the token after five seconds; zero
            // or a negative value sends the request with no deadline.
            if (timeout > 0)
            {
                using (var cancelToken = new CancellationTokenSource(timeout))
                {
                    Stream s = await realCall(path, contentType, payload, cancelToken.Token);
                    if (s == null)
                    {
                        // A null result means realCall swallowed an HttpRequestException after the
                        // token was cancelled, that is, after the deadline passed.
                        throw new TimeoutException("RPC timeout");
                    }

                    return s;
                }
            }

            return await realCall(path, contentType, payload);
        }
		
		private static async Task<Stream> SocketConnectCallback(SocketsHttpConnectionContext ctx, CancellationToken cancellationToken)
		{
            var socketEventArgs = new ConnectEventArgs();
            socketEventArgs.Initialize(cancellationToken);
			try
			{
				socketEventArgs.RemoteEndPoint = ctx.DnsEndPoint;

				//try resolve the dns
				if (!string.IsNullOrEmpty(ctx.DnsEndPoint.Host) && !IPAddress.TryParse(ctx.DnsEndPoint.Host, out _))
				{
					// Reached only for a non-empty host that is not an IP literal. If the resolver
					// returns nothing, RemoteEndPoint stays the DnsEndPoint and the socket connect
					// resolves the name itself.
					IPAddress[] resolvedIps = await SafeDNSResolver.Resolve(ctx.DnsEndPoint.Host); //**use our safe DNS resolution
					if (resolvedIps != null && resolvedIps.Length > 0)
					{
						// Spreads connections across the addresses: with three results and Next()
						// returning 7, 7 % 3 = 1 selects the second address.
						var index = dnsPickerRand.Next() % resolvedIps.Length;
						socketEventArgs.RemoteEndPoint = new IPEndPoint(resolvedIps [index], ctx.DnsEndPoint.Port);
					}
				}

				// Returns true while the connect is still pending and false when it finished
				// synchronously, which is why only the false branch checks SocketError here.
				if(Socket.ConnectAsync(SocketType.Stream,
												ProtocolType.Tcp, socketEventArgs))
				{
					// Connection will proceed asynchronously, register for cancellation to cancel it.
					using (cancellationToken.Register(s => Socket.CancelConnectAsync((SocketAsyncEventArgs)s), socketEventArgs))
					{
						await socketEventArgs.Builder.Task.ConfigureAwait(false);
					}
				}
                else if (socketEventArgs.SocketError != SocketError.Success)
                {
                    throw new SocketException((int)socketEventArgs.SocketError);
                }

				// ownsSocket is true, so disposing the returned stream also closes the connected
				// socket.
				return new NetworkStream(socketEventArgs.ConnectSocket, true);
			}
			catch(Exception ex)
			{
				// Failures caused by cancellation become OperationCanceledException; every other
				// failure is wrapped in HttpRequestException with the original as the inner
				// exception.
				if (CancellationHelper.ShouldWrapInOperationCanceledException(ex, cancellationToken))
               	{
                   throw CancellationHelper.CreateOperationCanceledException(ex, cancellationToken);
               	}
            	throw new HttpRequestException(ex.Message, ex);
			}
            finally
            {
                socketEventArgs.Clear();
                socketEventArgs.Dispose();
            }
		}
        
        private async Task<Stream> realCall(string path, string contentType, Stream payload,CancellationToken cancelToken = default)
        {
            try
            {
                using (HttpRequestMessage request = new())
                {
                    var content = new StreamContent(payload, 65536);
                    content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                    request.Method = HttpMethod.Post;
                    request.Content = content;
                    // The path is relative, so it resolves against the BaseAddress set in the
                    // constructor, and OverrideHost changes only the Host header.
                    request.RequestUri = new Uri(path, UriKind.Relative);
                    if (!string.IsNullOrWhiteSpace(OverrideHost))
                    {
                        request.Headers.Host = OverrideHost;
                    }

                    using (HttpResponseMessage response = await InternalClient.SendAsync(request, cancelToken)
                        .ConfigureAwait(false))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            var msg = await response.Content.ReadAsStringAsync();
                            throw new RPCHttpRequestException(response.StatusCode, msg);
                        }
                        // The body is copied into memory and rewound to position 0 because the
                        // response is disposed when this block ends, while the returned stream
                        // must stay readable.
                        var ret = new MemoryStream();
                        await response.Content.CopyToAsync(ret);
                        ret.Seek(0, SeekOrigin.Begin);
                        return ret;
                    }
                }
            }
            catch (HttpRequestException) when (cancelToken.IsCancellationRequested)
            {
                // Only an HttpRequestException raised after the token was cancelled becomes null.
                // Without a timeout the default token never cancels, so this filter cannot match.
                return null;
            }
        }

        public override string GetServerAddress()
        {
            return new Uri(serverURL).GetLeftPart(UriPartial.Authority);
        }

    }
}
