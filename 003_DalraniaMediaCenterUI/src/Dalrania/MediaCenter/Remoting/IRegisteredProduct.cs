using System;

namespace Dalrania.MediaCenter.Remoting
{
    /// <summary>
    /// A product the support service keeps up to date, as a caller reads it remotely.
    /// </summary>
    public interface IRegisteredProduct
    {
        bool AutomaticCheck { get; }
        bool AutomaticDownload { get; }
        bool AutomaticUpgrade { get; }
        Version InstalledVersion { get; }
        string Name { get; }
        Guid ProductCode { get; }
        Guid UpgradeCode { get; }
        Version UpgradeVersion { get; }
    }
}
