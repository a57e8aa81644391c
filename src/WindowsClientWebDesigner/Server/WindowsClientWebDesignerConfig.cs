/*
 * Central static configuration for the Windows client web designer server. RegisterRoutes stores
 * the route prefixes and names, maps two route patterns and sets a flag; CheckForValidConfig
 * requires that flag and an existing setup file. The static constructor subscribes to the
 * controller's close event and re-raises it as OnCloseDesignerSession, while
 * TriggerOnUploadComplete raises OnUploadComplete. The class also holds authentication,
 * compression and session settings, the client manager and a logger with a fallback. The file
 * defines the event argument types, an ID/object holder, a gzip action filter and an exception
 * filter that returns errors as HTTP 400.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Collections.Generic;
using evrilix.Reporting.DataProviders;
using System.Net;
using Newtonsoft.Json;
using System.IO.Compression;
using Microsoft.AspNetCore.Routing;
using System.ComponentModel;
using Microsoft.AspNetCore.Builder;
using evrilix.Reporting.Repository;
using evrilix.Reporting.Web.DataProviders;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Server
{
    public static class WindowsClientWebDesignerConfig
    {
        public const string WEBDESIGNER_CUSTOM_PROTOCOL = "webdesigner28://";

        #region Events
        
        /// <summary>
        /// Raised when closing a session of the client
        /// </summary>
        public static event EventHandler<CloseClientSessionEventArgs> OnCloseDesignerSession;

        /// <summary>
        /// Raised when a report was uploaded to the designer service
        /// </summary>
        public static event EventHandler<UploadCompleteEventArgs> OnUploadComplete;
        #endregion

        /// <summary>
        /// A static constructor runs once, before the first access to any member. Subscribing to
        /// OnCloseDesignerSession touches the class, so the forwarding handler is wired up before
        /// any subscriber can miss an event.
        /// </summary>
        static WindowsClientWebDesignerConfig()
        {
            WindowsClientWebDesignerController.OnCloseWindowsClientWebDesignerDataProvider += WebDesignerController_OnCloseClientSession;
        }

        private static void WebDesignerController_OnCloseClientSession(object sender, CloseClientSessionEventArgs e)
        {
            // The original sender is passed through unchanged; with no subscribers the
            // null-conditional call does nothing.
            OnCloseDesignerSession?.Invoke(sender, e);
        }

        internal static void TriggerOnUploadComplete(object sender, UploadCompleteEventArgs e)
        {
            // Internal, so only this library can raise the event; a null check skips it when
            // nobody listens.
            OnUploadComplete?.Invoke(sender, e);
        }

        /// <summary>
        /// One random GUID in "D" form (hyphenated hex) per application load, fixed for the process
        /// lifetime; WebdesignerClientManager writes it into its log lines.
        /// </summary>
        internal readonly static string ApplicationInstanceGuid = Guid.NewGuid().ToString("D");

        #region Setup

        /// <summary>
        /// Registers the required routes for the webdesigner to work.
        /// You have to call this method before you are trying to receive data from the designer to your application.
        /// </summary>
        /// <param name="routes"></param>
        /// <param name="realDataPreviewRoutePrefix"></param>
        /// <param name="realDataPreviewRouteName"></param>
        /// <param name="realDataPreviewControllerName"></param>
        /// <param name="webDesignerHandlerRoutePrefix"></param>
        /// <param name="webDesignerHandlerRouteName"></param>
        public static void RegisterRoutes(IRouteBuilder routes, string realDataPreviewRoutePrefix = "WindowsClientWebDesigner",
            string realDataPreviewRouteName = "WindowsClientWebDesigner",
            string realDataPreviewControllerName = "WindowsClientWebDesigner",
            string webDesignerHandlerRoutePrefix = "WebDesignerHandler",
            string webDesignerHandlerRouteName = "WebDesignerHandler")
        {
            // The names are stored before mapping because other code reads them through the
            // internal properties below.
            RealDataPreviewRoutePrefix = realDataPreviewRoutePrefix;
            RealDataPreviewRouteName = realDataPreviewRouteName;
            WebDesignerHandlerRoutePrefix = webDesignerHandlerRoutePrefix;
            WebDesignerHandlerRouteName = webDesignerHandlerRouteName;
            RealDataPreviewControllerName = realDataPreviewControllerName;

            // Here requestId is required and up to three IDs may follow. For example,
            // prefix/WindowsClientWebDesigner/GetRows/abc/t1 yields action GetRows, requestId
            // "abc" and id "t1".
            MapRouteRouteBuilderExtensions.MapRoute(routes, realDataPreviewRouteName, realDataPreviewRoutePrefix + "/{controller}/{action=Index}/{requestId}/{id?}/{secondIdentifier?}/{thirdIdentifier?}");
            // The handler route has no requestId segment, only one optional id.
            MapRouteRouteBuilderExtensions.MapRoute(routes, WebDesignerHandlerRouteName, WebDesignerHandlerRoutePrefix + "/{controller}/{action=Index}/{id?}");

            // Set only after both routes are mapped; CheckForValidConfig rejects any use before
            // this.
            RouteRegistered = true;
        }

        /// <summary>
        /// Registers the required endpoints for the webdesigner to work.
        /// You have to call this method before you are trying to receive data from the designer to your application.
        /// </summary>
        /// <param name="endpointRouteBuilder"></param>
        /// <param name="realDataPreviewRoutePrefix"></param>
        /// <param name="realDataPreviewRouteName"></param>
        /// <param name="realDataPreviewControllerName"></param>
        /// <param name="webDesignerHandlerRoutePrefix"></param>
        /// <param name="webDesignerHandlerRouteName"></param>
        public static void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder, string realDataPreviewRoutePrefix = "WindowsClientWebDesigner",
            string realDataPreviewRouteName = "WindowsClientWebDesigner",
            string realDataPreviewControllerName = "WindowsClientWebDesigner",
            string webDesignerHandlerRoutePrefix = "WebDesignerHandler",
            string webDesignerHandlerRouteName = "WebDesignerHandler")
        {
            RealDataPreviewRoutePrefix = realDataPreviewRoutePrefix;
            RealDataPreviewRouteName = realDataPreviewRouteName;
            WebDesignerHandlerRoutePrefix = webDesignerHandlerRoutePrefix;
            WebDesignerHandlerRouteName = webDesignerHandlerRouteName;
            RealDataPreviewControllerName = realDataPreviewControllerName;

            // The endpoint-routing variant of the same setup; the defaults object supplies
            // "WindowsClientWebDesigner" as the controller value.
            ControllerEndpointRouteBuilderExtensions.MapControllerRoute(endpointRouteBuilder, defaults: new
            {
                controller = "WindowsClientWebDesigner"
            }, name: realDataPreviewRouteName, pattern: realDataPreviewRoutePrefix + "/{controller}/{action=Index}/{requestId}/{id?}/{secondIdentifier?}/{thirdIdentifier?}");
            ControllerEndpointRouteBuilderExtensions.MapControllerRoute(endpointRouteBuilder, name: WebDesignerHandlerRouteName, pattern: WebDesignerHandlerRoutePrefix + "/{controller}/{action=Index}/{id?}");

            RouteRegistered = true;
        }

        /// <summary>
        /// Private, so only the RegisterRoutes overloads can set it; it starts as false.
        /// </summary>
        [Browsable(true), DefaultValue(false), NotifyParentProperty(true)]
        static bool RouteRegistered { get; set; }

        /// <summary>
        /// The route check runs first. File.Exists returns false for a null or empty path, so an
        /// unset WindowsClientWebDesignerSetupFile fails the same way as a missing file.
        /// </summary>
        internal static void CheckForValidConfig()
        {
            if (!RouteRegistered)
            {
                throw new ListLabelException("The required routes for List & Label Webdesigner are not registered. Please call WindowsClientWebDesignerConfig.RegisterRoutes().");
            }

            if (!File.Exists(WindowsClientWebDesignerSetupFile))
            {
                throw new ListLabelException("WebDesignerConfig.WindowsClientWebDesignerSetupFile must be set to an absolute file path which is accessible for the web application process.");
            }
        }
        #endregion

        /// <summary>
        /// These stay null until a RegisterRoutes overload runs.
        /// </summary>
        internal static string RealDataPreviewRoutePrefix { get; private set; }
        internal static string RealDataPreviewRouteName { get; private set; }
        internal static string RealDataPreviewControllerName { get; private set; }
        internal static string WebDesignerHandlerRoutePrefix { get; private set; }
        internal static string WebDesignerHandlerRouteName { get; private set; }
        public static WindowsClientWebDesignerAuthenticationModes AuthenticationMode { get; set; } = WindowsClientWebDesignerAuthenticationModes.None;
        public static string AuthenticationCustomCookieName { get; set; }
        /// <summary>
        /// Read by AllowCompressionAttribute on every action; true turns gzip off completely.
        /// </summary>
        public static bool DisableResponseCompression { get; set; } = false;
        public static bool EnableSessionState { get; set; } = false;

        /// <summary>
        /// Defaults to the memory-cache manager with a sliding lifetime; it can be swapped for
        /// another IWebDesignerClientManager.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static IWebDesignerClientManager ClientManager { get; set; } = new WebdesignerClientManager();

        /// <summary>
        /// Must name a file that exists, or CheckForValidConfig throws.
        /// </summary>
        public static string WindowsClientWebDesignerSetupFile { get; set; }
        public static string LicensingInfo { get; set; }

        #region Logging

        private static ILlLogger _defaultLogger;

        /// <summary>
        /// Falls back to the core debug-output logger while no logger has been set.
        /// </summary>
        internal static ILlLogger Logger => _defaultLogger ?? LoggingHelper.LlCoreDebugOutputLogger;

        public static void SetLogger(ILlLogger logger, bool overrideExisting)
        {
            // A logger is only replaced when none is set or overrideExisting is true; passing null
            // with true restores the fallback.
            _defaultLogger = _defaultLogger == null || overrideExisting ? logger : _defaultLogger;
        }
        #endregion
    }

    /// <summary>
    /// The two IDs are fixed at construction, while DataProvider stays writable afterwards.
    /// </summary>
    public sealed class RequestDataProviderEventArgs : EventArgs
    {
        public RequestDataProviderEventArgs(string dataProviderID, string requestId)
        {
            DataSourceID = dataProviderID;
            RequestId = requestId;
        }

        public string DataSourceID { get; private set; }

        public string RequestId { get; private set; }

        public IDataProvider DataProvider { get; set; }
    }

    public sealed class CloseClientSessionEventArgs : EventArgs
    {
        public CloseClientSessionEventArgs(string requestID)
        {
            RequestID = requestID;
        }

        public string RequestID { get; private set; }
    }

    public class UploadCompleteEventArgs : EventArgs
    {
        private string _ReportPath;

        public UploadCompleteEventArgs(string reportPath)
        {
            _ReportPath = reportPath;
        }

        public string ReportPath
        {
            get
            {
                return _ReportPath;
            }
        }
    }

    #region LlCacheObject
    /// <summary>
    /// An immutable pair of an ID and an object; both are set once in the constructor.
    /// </summary>
    class LlCacheObject
    {
        private string _objectID;

        public string ObjectID
        {
            get { return _objectID; }
        }

        private object _storedObject;

        public object StoredObject
        {
            get { return _storedObject; }
        }

        public LlCacheObject(string objectID, object objectToStore)
        {
            _objectID = objectID;
            _storedObject = objectToStore;
        }
    }
    #endregion

    #region AllowCompressionAttribute
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class AllowCompressionAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Runs after the action and before its result executes, so the response body is not yet
        /// written. A ContentResult can still be swapped for compressed bytes; any other result
        /// type passes through unchanged.
        /// </summary>
        public override void OnActionExecuted(ActionExecutedContext actContext)
        {
            if (!WindowsClientWebDesignerConfig.DisableResponseCompression)
            {
                try
                {
                    Microsoft.Extensions.Primitives.StringValues acceptEncoding;
                    actContext.HttpContext.Request.Headers.TryGetValue("Accept-Encoding", out acceptEncoding);
                    // the body is not written yet: the text of the action's result is compressed and sent in its place
                    if (acceptEncoding.Contains("gzip", StringComparer.InvariantCultureIgnoreCase) && actContext.Result is ContentResult result && result.Content != null)
                    {
                        // The text is encoded as UTF-8, which matches the fallback content type's
                        // charset when the result has none.
                        byte[] originalBytes = System.Text.Encoding.UTF8.GetBytes(result.Content);
                        byte[] compressedBytes = CompressGzip(originalBytes);
                        actContext.Result = new FileContentResult(compressedBytes, result.ContentType ?? "text/plain; charset=utf-8");
                        // FileContentResult has no status of its own, so the original status (or
                        // 200 when unset) goes onto the response directly.
                        actContext.HttpContext.Response.StatusCode = result.StatusCode ?? (int)HttpStatusCode.OK;
                        actContext.HttpContext.Response.Headers.Add("Content-Encoding", "gzip");
                    }
                }
                catch (Exception)
                {
                }
            }

            // Reached on every path, including when compression is disabled or an exception was
            // swallowed above.
            base.OnActionExecuted(actContext);
        }

        private static byte[] CompressGzip(byte[] raw)
        {
            using (var memory = new MemoryStream())
            {
                // The GZipStream must be disposed before ToArray, because disposal writes the
                // final block and the gzip footer. MemoryStream.ToArray still works after the
                // stream has been closed.
                using (var gzip = new GZipStream(memory, CompressionMode.Compress))
                {
                    gzip.Write(raw, 0, raw.Length);
                }
                return memory.ToArray();
            }
        }
    }
    #endregion

    #region WindowsClientWebDesignerControllerErrorHandlingAttribute
    /// <summary>
    /// this attribute ensures that in case of an error we can return it to the client in the correct format the client is expecting
    /// </summary>
    sealed class WindowsClientWebDesignerControllerErrorHandlingAttribute : ExceptionFilterAttribute
    {
        public override void OnException(ExceptionContext context)
        {
            // Every unhandled action exception becomes an HTTP 400 result whose text holds the
            // message, a blank line, then the stack trace.
            context.Result = WebControllerHelper.ResultValue("Message: " + Environment.NewLine + context.Exception.Message + Environment.NewLine + Environment.NewLine + "StackTrace:" + Environment.NewLine + context.Exception.StackTrace, HttpStatusCode.BadRequest);
        }
    }
    #endregion
}
