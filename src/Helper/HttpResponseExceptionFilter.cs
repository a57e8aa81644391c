using System.Net.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Turns an <see cref="HttpResponseException"/> thrown by an action into its response: the
    /// status code and the text content of the exception's message. Register it in the MVC
    /// options (options.Filters.Add&lt;HttpResponseExceptionFilter&gt;()).
    /// </summary>
    public sealed class HttpResponseExceptionFilter : IActionFilter, IOrderedFilter
    {
        /// <summary>
        /// Runs after the other action filters, so it sees the exception first.
        /// </summary>
        public int Order => int.MaxValue - 10;

        public void OnActionExecuting(ActionExecutingContext context)
        {
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
            if (context.Exception is HttpResponseException exception)
            {
                HttpResponseMessage response = exception.Response;
                string content = response.Content?.ReadAsStringAsync().GetAwaiter().GetResult();
                context.Result = new ContentResult
                {
                    Content = content,
                    ContentType = response.Content?.Headers.ContentType?.ToString(),
                    StatusCode = (int)response.StatusCode,
                };
                context.ExceptionHandled = true;
            }
        }
    }
}
