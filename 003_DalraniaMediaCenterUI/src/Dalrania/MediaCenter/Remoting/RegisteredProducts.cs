/*
 * Exposes a remoted product-registration service as static calls. The static constructor binds the
 * IRegisteredProducts interface to its IPC endpoint before any member runs. Each method then
 * obtains the service with GetService, forwards its arguments unchanged and returns whatever the
 * service returns.
 */
using System;
using Dalrania.Remoting;
using System.Runtime.CompilerServices;

namespace Dalrania.MediaCenter.Remoting
{	public class RegisteredProducts : RemoteService<IRegisteredProducts>
	{	static RegisteredProducts()
		{	RegisterServiceUrl(typeof(IRegisteredProducts), "ipc://Dalrania.MediaCenter.Service/RegisteredProducts");
		}
		
		/// <summary>
		/// The constructor is internal, so code outside this assembly can reach the service only
		/// through the static members.
		/// </summary>
		internal RegisteredProducts()
		{
		}
		
		/// <summary>
		/// Lets callers test whether the service can be reached before using the forwarding calls.
		/// </summary>
		public static bool IsServiceAvailable
		{	get
			{	return InnerIsServiceAvailable;
			}
		}

        public static bool AddProduct(Guid upgradeCode, bool autoCheck, bool autoDownload, bool autoInstall)
        { return GetService().ConfigureProduct(upgradeCode, autoCheck, autoDownload, autoInstall); }

        public static bool ConfigureProduct(Guid upgradeCode, bool autoCheck, bool autoDownload, bool autoInstall)
        { return GetService().ConfigureProduct(upgradeCode, autoCheck, autoDownload, autoInstall); }

        public static IRegisteredProduct GetProduct(Guid upgradeCode)
        { return GetService().GetProduct(upgradeCode); }

        public static bool IsProductConfigured(Guid upgradeCode)
        { return GetService().IsProductConfigured(upgradeCode); }

        public static bool IsProductInstalled(Guid upgradeCode)
        { return GetService().IsProductInstalled(upgradeCode); }

        public static void RegisterUse(Guid upgradeCode, Version version)
        { GetService().RegisterUse(upgradeCode, version); }

        public static bool RemoveProduct(Guid upgradeCode)
        { return GetService().RemoveProduct(upgradeCode); }

    }
}
