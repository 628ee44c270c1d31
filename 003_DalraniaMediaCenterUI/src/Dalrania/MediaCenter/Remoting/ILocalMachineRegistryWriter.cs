using Microsoft.Win32;

namespace Dalrania.MediaCenter.Remoting
{
    /// <summary>
    /// Hands out writable HKEY_LOCAL_MACHINE keys that the support service publishes.
    /// </summary>
    public interface ILocalMachineRegistryWriter
    {
        RegistryKey GetKey(string registeredKeyPath);
    }
}
