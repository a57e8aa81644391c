using System;
using System.ComponentModel;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Helper
{
    /// <summary>
    /// Class helper for the <see cref="ColorHelper"/>
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public static class ColorHelper
    {
        /// <summary>
        /// Converts the hexValue BGR to the value ARGB.
        /// </summary>
        /// <returns></returns>
        public static string ConvertBGRHexToARGB(string hexValue)
        {
            // Convert.ToInt32 with base 16 accepts the "0x" prefix, so "#FF0000" gives "16711680".
            // Eight digits from 80000000 up turn negative: "#FFFFFFFF" gives "-1".
            hexValue = hexValue.Replace("#", "0x");
            return Convert.ToInt32(hexValue, 16).ToString();
        }
    }
}
