using System.Net;
using System.Net.Http;

namespace BraroNia.RPC
{
    /// <summary>
    /// An RPC call answered with an error status; keeps the status and the response body.
    /// </summary>
    public class RPCHttpRequestException : HttpRequestException
    {
        public string Body { get; }

        public RPCHttpRequestException(HttpStatusCode statusCode, string body)
            : base($"RPC call failed with status {(int)statusCode}: {body}", null, statusCode)
        {
            Body = body;
        }
    }
}
