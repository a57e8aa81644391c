using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Client
{
    /// <summary>
    /// The answer of the server to a request of <see cref="SelratecHttpClient"/>: status code and body.
    /// The body is a string for text content (JSON, plain text, ...) and a byte array for binary content;
    /// an empty body is an empty string.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SelratecHttpResponse
    {
        internal SelratecHttpResponse(HttpStatusCode statusCode, object result)
        {
            StatusCode = statusCode;
            Result = result;
        }

        public HttpStatusCode StatusCode { get; private set; }

        /// <summary>
        /// True for a status code in the range 200-299.
        /// </summary>
        public bool Success => (int)StatusCode >= 200 && (int)StatusCode <= 299;

        /// <summary>
        /// The body: a string for text content, a byte array for binary content.
        /// </summary>
        public object Result { get; private set; }

        /// <summary>
        /// Reads the body as JSON. An empty body gives the default value of T.
        /// </summary>
        public T ReadFromJson<T>()
        {
            string text = ResultAsText();
            if (string.IsNullOrWhiteSpace(text))
            {
                return default;
            }

            return JsonConvert.DeserializeObject<T>(text);
        }

        /// <summary>
        /// Reads the body as a value of type T: the body itself when it already is one,
        /// otherwise the JSON value of the body converted to T.
        /// </summary>
        public T ReadAs<T>()
        {
            if (Result is T value)
            {
                return value;
            }

            object token = ReadFromJson<object>();
            if (token == null)
            {
                return default;
            }

            if (token is T typedToken)
            {
                return typedToken;
            }

            return (T)Convert.ChangeType(token, typeof(T), CultureInfo.InvariantCulture);
        }

        private string ResultAsText()
        {
            if (Result is byte[] bytes)
            {
                return System.Text.Encoding.UTF8.GetString(bytes);
            }

            return Result?.ToString();
        }
    }
}
