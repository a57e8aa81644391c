using System.IO;
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using CacheControlHeaderValue = System.Net.Http.Headers.CacheControlHeaderValue;
using MediaTypeHeaderValue = System.Net.Http.Headers.MediaTypeHeaderValue;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Builds the action results of the controllers step by step: a result with a status code is
    /// created first, then content, headers and content type are added. Headers and cache control
    /// go to the controller's response; content and content type go to the result.
    /// </summary>
    internal static class WebControllerHelper
    {
        /// <summary>
        /// A result without content.
        /// </summary>
        internal static IActionResult Empty()
        {
            return new EmptyResult();
        }

        /// <summary>
        /// A result with only the status code.
        /// </summary>
        internal static IActionResult ResultValue(HttpStatusCode statusCode)
        {
            return new StatusCodeResult((int)statusCode);
        }

        /// <summary>
        /// A 200 result whose body is the text as it is (callers pass plain text or JSON they
        /// serialized themselves).
        /// </summary>
        internal static IActionResult ResultValue(string value)
        {
            return ResultValue(value, HttpStatusCode.OK);
        }

        /// <summary>
        /// A result with the status code whose body is the text as it is; null gives an empty body.
        /// </summary>
        internal static IActionResult ResultValue(string value, HttpStatusCode statusCode)
        {
            return new ContentResult
            {
                Content = value,
                StatusCode = (int)statusCode,
            };
        }

        /// <summary>
        /// A result with the status code whose body is the value serialized as JSON.
        /// </summary>
        internal static IActionResult CreateResponse(HttpRequest request, object value, HttpStatusCode statusCode)
        {
            return new ContentResult
            {
                Content = JsonConvert.SerializeObject(value),
                ContentType = "application/json; charset=utf-8",
                StatusCode = (int)statusCode,
            };
        }

        /// <summary>
        /// Returns a result with the text as body and the status code of <paramref name="result"/>.
        /// </summary>
        internal static IActionResult SetContent(this IActionResult result, string content)
        {
            return new ContentResult
            {
                Content = content,
                StatusCode = GetStatusCode(result),
            };
        }

        /// <summary>
        /// Returns a result that sends the stream with the media type; with a file name the
        /// response asks the browser to download it under that name. The stream is disposed after
        /// it has been sent.
        /// </summary>
        internal static IActionResult SetStreamContent(IActionResult result, Stream stream, MediaTypeHeaderValue mediaType, string fileName = null)
        {
            var streamResult = new FileStreamResult(stream, mediaType.ToString());
            if (!string.IsNullOrEmpty(fileName))
            {
                streamResult.FileDownloadName = fileName;
            }
            return streamResult;
        }

        /// <summary>
        /// Sets the content type of the result, or of the response if the result carries none.
        /// </summary>
        internal static void SetContentType(ControllerBase controller, IActionResult result, MediaTypeHeaderValue mediaType)
        {
            switch (result)
            {
                case ContentResult contentResult:
                    contentResult.ContentType = mediaType.ToString();
                    break;
                case FileStreamResult:
                    // A stream result keeps the media type it was created with.
                    break;
                default:
                    controller.Response.ContentType = mediaType.ToString();
                    break;
            }
        }

        /// <summary>
        /// Adds a header to the response of the controller.
        /// </summary>
        internal static void AddHeaders(ControllerBase controller, IActionResult result, string name, string value)
        {
            controller.Response.Headers.Append(name, value);
        }

        /// <summary>
        /// Sets the Cache-Control header of the response of the controller.
        /// </summary>
        internal static void SetCacheControl(ControllerBase controller, IActionResult result, CacheControlHeaderValue cacheControl)
        {
            controller.Response.Headers.CacheControl = cacheControl.ToString();
        }

        private static int? GetStatusCode(IActionResult result)
        {
            switch (result)
            {
                case StatusCodeResult statusCodeResult:
                    return statusCodeResult.StatusCode;
                case ContentResult contentResult:
                    return contentResult.StatusCode;
                case ObjectResult objectResult:
                    return objectResult.StatusCode;
                default:
                    return null;
            }
        }
    }
}
