using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using evrilix.Reporting.Web.WebReportDesigner.Server.Services.Interfaces;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Implementation for Interface <see cref="IConfigurationService"/>, which is used in WebReportDesigner with "Dependency Injection"
    /// </summary>
    internal class ConfigurationService : IConfigurationService
    {
        /// <summary>
        /// Gets the Configuration For Documentation Button
        /// </summary>
        /// <returns></returns>
        public DocumentationConfig GetDocumentationConfig(IWebReportDesignerInstance instance)
        {
            if (instance == null)
            {
                return null;
            }

            // The option counts as set only when its value converts to exactly 1; any other value
            // reports false.
            bool dotNet6Compile = instance.Ll.Core.LlGetOption(LlOption.DotNet6).ToInt32() == 1;
            return new DocumentationConfig(WebReportDesignerConfig.DocumentationURL, dotNet6Compile);
        }

        /// <summary>
        /// Gets the loaded modules, when debug mode is turned on
        /// </summary>
        /// <returns></returns>
        public string GetLoadedModules(IWebReportDesignerInstance instance)
        {
            if (instance == null)
            {
                return null;
            }

            // Module information leaves the server only in debug mode; otherwise the caller gets
            // an empty string, not null.
            if (WebReportDesignerConfig.Debug)
            {
                // The numeric option id is passed as given.
                return instance.Ll.Core.LlGetOptionString(90);
            }

            return "";
        }
    }
}
