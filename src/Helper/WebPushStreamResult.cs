using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// A result whose body is written by a callback when the result is executed. The callback gets
    /// a stream to write to and may close it; what it wrote is then sent with the content type.
    /// </summary>
    internal sealed class WebPushStreamResult : IActionResult
    {
        private readonly string _contentType;
        private readonly Action<Stream> _onStreamAvailable;

        internal WebPushStreamResult(string contentType, Action<Stream> onStreamAvailable)
        {
            _contentType = contentType;
            _onStreamAvailable = onStreamAvailable;
        }

        public async Task ExecuteResultAsync(ActionContext context)
        {
            // The callback writes synchronously, which the server does not allow on the response
            // body, so it writes into a buffer that is then copied to the response.
            byte[] content;
            using (var buffer = new MemoryStream())
            {
                _onStreamAvailable(buffer);
                // ToArray also works after the callback closed the stream.
                content = buffer.ToArray();
            }

            var response = context.HttpContext.Response;
            response.ContentType = _contentType;
            response.ContentLength = content.Length;
            await response.Body.WriteAsync(content, 0, content.Length, context.HttpContext.RequestAborted);
        }
    }
}
