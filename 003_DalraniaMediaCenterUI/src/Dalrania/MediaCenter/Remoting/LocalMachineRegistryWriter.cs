using System;
using Dalrania.Remoting;
using Microsoft.Win32;

namespace Dalrania.MediaCenter.Remoting
{	public class LocalMachineRegistryWriter : RemoteService<ILocalMachineRegistryWriter>
	{	static LocalMachineRegistryWriter()
		{	RegisterServiceUrl(typeof(ILocalMachineRegistryWriter), "ipc://Dalrania.MediaCenter.Service/LocalMachineRegistryWriter");
		}

		internal LocalMachineRegistryWriter()
		{
		}

		public static bool IsServiceAvailable
		{	get
			{	return InnerIsServiceAvailable;
			}
		}

        /// <summary>
        /// A writable key for a path the service publishes; the service refuses any other.
        /// </summary>
        public static RegistryKey GetKey(string registeredKeyPath)
        { return GetService().GetKey(registeredKeyPath); }
    }
}
