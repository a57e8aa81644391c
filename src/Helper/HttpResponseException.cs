using System;
using System.Net;
using System.Net.Http;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Thrown by an action to end the request with the given response (status code and, if set,
    /// text content). <see cref="HttpResponseExceptionFilter"/> turns it into the response.
    /// </summary>
    public class HttpResponseException : Exception
    {
        /// <summary>
        /// Ends the request with the status code and no content.
        /// </summary>
        public HttpResponseException(HttpStatusCode statusCode)
            : this(new HttpResponseMessage(statusCode))
        {
        }

        /// <summary>
        /// Ends the request with the status code and content of <paramref name="response"/>.
        /// </summary>
        public HttpResponseException(HttpResponseMessage response)
            : base(response.ReasonPhrase)
        {
            Response = response;
        }

        /// <summary>
        /// The response to send.
        /// </summary>
        public HttpResponseMessage Response { get; }
    }
}
