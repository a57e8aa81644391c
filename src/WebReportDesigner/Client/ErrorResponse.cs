namespace evrilix.Reporting.Web.WebReportDesigner.Client
{
    /// <summary>
    /// The JSON body of an error answer to the designer client: { "Error": ... }.
    /// </summary>
    internal sealed class ErrorResponse<T>
    {
        public ErrorResponse(T error)
        {
            Error = error;
        }

        /// <summary>
        /// The error, for example the message of the exception.
        /// </summary>
        public T Error { get; }
    }
}
