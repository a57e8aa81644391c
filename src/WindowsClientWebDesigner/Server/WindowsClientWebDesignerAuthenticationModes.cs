namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Server
{
    /// <summary>
    /// The authentication that the Windows client Web Designer uses when it calls the server.
    /// </summary>
    public enum WindowsClientWebDesignerAuthenticationModes
    {
        /// <summary>
        /// No authentication.
        /// </summary>
        None = 0
    }
}
