using System;
using System.ComponentModel;
using evrilix.Reporting.DataProviders;
using evrilix.Reporting.Repository;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Server
{
    /// <summary>
    /// One session of the Windows client Web Designer: the data provider and repository that the host supplies for it.
    /// Disposed when the session ends.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public interface IWebDesignerInstance : IDisposable
    {
        /// <summary>
        /// Id of the session; the client sends it with every request.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// The data provider whose data the designer shows.
        /// </summary>
        IDataProvider Datasource { get; }

        /// <summary>
        /// The repository the designer loads and stores its items in, or null.
        /// </summary>
        IRepository FileRepository { get; }
    }
}
