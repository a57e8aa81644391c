using System;
using System.Runtime.InteropServices;
using System.Text;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Not for use in user code
    /// </summary>
    internal static class NativeMethods
    {
        #region String resource ids
        // Ids of the texts the HTML5 viewer loads with LoadString (ViewerPrintState._resourceStringIDs).
        internal const uint IDS_PREPARE_EXPORT = 34001;
        internal const uint IDS_REPORT_PRINT_PROGRESS = 34002;
        internal const uint IDS_OPERATION_ABORTED = 34003;
        internal const uint IDS_INVALID_FILTER_PARAMS = 34004;
        internal const uint IDS_FILTER_PARAMS_TITLE = 34005;
        internal const uint IDS_OK = 4453;
        internal const uint IDS_MONTH_JULY = 34006;
        internal const uint IDS_DAY_TUESDAY = 34007;
        internal const uint IDS_CALENDAR_JULY_2016 = 34008;
        internal const uint IDS_CALENDAR_SEPTEMBER_2015 = 34009;
        #endregion

        #region Imports
        /// <summary>
        /// Loads a string resource from the executable file associated with a specified module.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal extern static int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);

        /// <summary>
        /// Retrieves the module handle for the specified module.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public extern static IntPtr GetModuleHandle(string lpModuleName);

        /// <summary>
        /// Retrieves the fully qualified path for the file that contains the specified module.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public extern static uint GetModuleFileName([In] IntPtr hModule, [Out] StringBuilder lpFilename, [In][MarshalAs(UnmanagedType.U4)] int nSize);
        #endregion
    }
}
