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
