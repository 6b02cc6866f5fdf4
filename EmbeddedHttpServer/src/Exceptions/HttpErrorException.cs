using System;
using System.Net;

namespace EmbeddedHttpServer.Exceptions
{
    /// <summary>
    /// Error of a web-service request, answered to the caller with its HTTP status (403 when a
    /// token does not grant what is asked...) and its message; Public: the message may be shown to
    /// the caller as it is.
    /// </summary>
    [Serializable]
    public partial class HttpErrorException : Exception
    {
        public readonly HttpStatusCode StatusCode;
        public readonly bool Public;

        public HttpErrorException(HttpStatusCode StatusCode, string Message, bool Public = false) : base(Message)
        {
            this.StatusCode = StatusCode;
            this.Public = Public;
        }
    }
}
