/*
 * Turns an exception thrown during an MVC action into an HTTP 500 response with a JSON body. The
 * body holds the exception's type name, message, stack trace, inner exception, HResult and help
 * link. Setting ExceptionHandled keeps MVC from passing the exception on to further handling.
 */
using evrilix.Reporting.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace evrilix.Reporting.Web.Helper
{
    /// <summary>
    /// Internal filter that returns exceptions as json
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public sealed class JsonExceptionFilter : ExceptionFilterAttribute
    {
        public override void OnException(ExceptionContext context)
        {
            var ex = context.Exception;
            var model = new { Type = ex.GetType().Name, Message = ex.Message, Stack = ex.StackTrace, Exception = ex.InnerException, HResult = ex.HResult, HelpLink = ex.HelpLink };

            // This serializes with Json.NET's default settings, not the custom settings used for
            // request bodies.
            string json = JsonConvert.SerializeObject(model);

            context.Result = new ContentResult
            {
                Content = json,
                ContentType = "application/json",
                StatusCode = 500
            };

            context.ExceptionHandled = true;
        }
    }
}
