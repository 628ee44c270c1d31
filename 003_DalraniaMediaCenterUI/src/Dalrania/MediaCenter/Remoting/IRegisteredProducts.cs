using System;

namespace Dalrania.MediaCenter.Remoting
{
    /// <summary>
    /// The support service's registry of products it keeps up to date.
    /// </summary>
    public interface IRegisteredProducts
    {
        bool AddProduct(Guid upgradeCode, bool autoCheck, bool autoDownload, bool autoInstall);
        bool ConfigureProduct(Guid upgradeCode, bool autoCheck, bool autoDownload, bool autoInstall);
        IRegisteredProduct GetProduct(Guid upgradeCode);
        bool IsProductConfigured(Guid upgradeCode);
        bool IsProductInstalled(Guid upgradeCode);
        void RegisterUse(Guid upgradeCode, Version version);
        bool RemoveProduct(Guid upgradeCode);
    }
}
