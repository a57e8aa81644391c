namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Specifies the different kinds of authentication that can be used with the integrated Web Viewer and Designer.
    /// </summary>
    public enum WebReportAuthenticationType
    {
        /// <summary>
        /// No authentication scheme is added when integrated viewer/designer is used.
        /// </summary>
        None = 0,

        /// <summary>
        /// The cookie authentication middleware in the .NET Framework is used by the integrated viewer/designer through the security package.
        /// </summary>
        Cookie = 1,

        /// <summary>
        /// The JSON Web Token (JWT) authentication middleware in .NET Core or .NET Framework is used by the integrated viewer/designer through the security package.
        /// </summary>
        JWT = 2
    }
}
