using System.IO;
using System.Reflection;
using System.Text;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Base of the HTML renderers of the viewer and the designer; reads the scripts embedded in
    /// this assembly.
    /// </summary>
    internal abstract class BaseHtmlRenderer
    {
        /// <summary>
        /// Returns the text of the embedded resource of this assembly with the given manifest name,
        /// for example "evrilix.Reporting.Web.Scripts.WebReportViewer.WebReportViewer.js".
        /// </summary>
        /// <exception cref="FileNotFoundException">The assembly holds no resource of that name.</exception>
        internal static string EmbeddedResourceAsString(string resourceName)
        {
            Assembly assembly = typeof(BaseHtmlRenderer).Assembly;
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException($"The embedded resource '{resourceName}' was not found in {assembly.GetName().Name}.", resourceName);
                }

                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
