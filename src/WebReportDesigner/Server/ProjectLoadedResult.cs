namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
    /// <summary>
    /// Result of the ProjectLoaded action.
    /// </summary>
    internal enum ProjectLoadedResult
    {
        /// <summary>
        /// ProjectLoaded means loading succeeded with no expression errors.
        /// ProjectLoadedWithExpressionErrors means it loaded but some expressions failed.
        /// InstanceInvalid refers to the designer instance, not the project.
        /// </summary>
        ProjectLoaded,
        ProjectLoadedWithExpressionErrors,
        ProjectNotLoaded,
        InstanceInvalid
    }
}
