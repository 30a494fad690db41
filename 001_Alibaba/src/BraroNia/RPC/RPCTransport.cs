using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace BraroNia.RPC
{
    /// <summary>
    /// Sends an RPC call to a path on the server and returns the response body.
    /// </summary>
    public abstract class RPCTransport
    {
        public abstract Task<Stream> Call(string path, string payload, int timeoutMS);

        public abstract Task<Stream> Call(string path, Stream payload, int timeout);

        public abstract string GetServerAddress();
    }

    public static class RPCTransportExtensions
    {
        /// <summary>
        /// The HttpClient the transport sends its calls with.
        /// </summary>
        public static HttpClient AsHttpClient(this RPCTransport transport)
        {
            return ((HttpRPCTransport)transport).InternalClient;
        }
    }
}
