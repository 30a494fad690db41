// Stand-in for the socket handler package: the handler hands its work on to the framework's
// SocketsHttpHandler, and the two helpers its connect callback uses are written here.
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace System.Net.Http
{
    public class StandardSocketsHttpHandler : DelegatingHandler
    {
        private readonly SocketsHttpHandler inner;
        private Func<SocketsHttpConnectionContext, CancellationToken, Task<Stream>> connectCallback;

        public StandardSocketsHttpHandler() : this(new SocketsHttpHandler())
        {
        }

        private StandardSocketsHttpHandler(SocketsHttpHandler inner) : base(inner)
        {
            this.inner = inner;
        }

        public DecompressionMethods AutomaticDecompression
        {
            get => inner.AutomaticDecompression;
            set => inner.AutomaticDecompression = value;
        }

        public IWebProxy Proxy
        {
            get => inner.Proxy;
            set => inner.Proxy = value;
        }

        public SslClientAuthenticationOptions SslOptions => inner.SslOptions;

        public Func<SocketsHttpConnectionContext, CancellationToken, Task<Stream>> ConnectCallback
        {
            get => connectCallback;
            set
            {
                connectCallback = value;
                inner.ConnectCallback = (context, token) => new ValueTask<Stream>(value(context, token));
            }
        }
    }

    /// <summary>
    /// Connect arguments whose Builder task completes with the connect: success, the socket error,
    /// or cancellation by the token given to Initialize.
    /// </summary>
    public sealed class ConnectEventArgs : SocketAsyncEventArgs
    {
        private CancellationToken token;

        public TaskCompletionSource Builder { get; private set; }

        public void Initialize(CancellationToken cancellationToken)
        {
            token = cancellationToken;
            Builder = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        /// <summary>
        /// Forgets the token once the connect is over.
        /// </summary>
        public void Clear() => token = default;

        protected override void OnCompleted(SocketAsyncEventArgs e)
        {
            if (SocketError == SocketError.Success)
            {
                Builder.TrySetResult();
            }
            else if (token.IsCancellationRequested)
            {
                Builder.TrySetCanceled(token);
            }
            else
            {
                Builder.TrySetException(new SocketException((int)SocketError));
            }
        }
    }

    public static class CancellationHelper
    {
        /// <summary>
        /// A failure counts as caused by the token once the token is cancelled.
        /// </summary>
        public static bool ShouldWrapInOperationCanceledException(Exception exception, CancellationToken cancellationToken) => cancellationToken.IsCancellationRequested;

        public static Exception CreateOperationCanceledException(Exception innerException, CancellationToken cancellationToken) =>
            new OperationCanceledException("The operation was canceled.", innerException, cancellationToken);
    }
}
