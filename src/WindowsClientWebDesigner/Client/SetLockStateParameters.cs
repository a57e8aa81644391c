/*
 * Plain data holder with two boolean flags, AquireLock and WasLocked, both false by default.
 */
using System.ComponentModel;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Client;

[Browsable(false)]
[EditorBrowsable(EditorBrowsableState.Never)]
public class SetLockStateParameters
{
    public bool AquireLock { get; set; }
    public bool WasLocked { get; set; }
}
