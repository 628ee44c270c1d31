using Dalrania.Windows;
using Microsoft.Win32;
using System;
using System.IO;

namespace Dalrania.MediaCenter.Service
{
    /// <summary>
    /// This class manages the applications in the Windows Media Center library,
    /// primarily to refresh the local cache of application data.
    /// </summary>
    internal class MediaCenterServer : MarshalByRefObject
    {
        /// <summary>
        /// Manages the InstallPath configuration value from the service.
        /// </summary>
        private static String InstallPath = null;

        /// <summary>
        /// Notifies Windows Media Center that applications have been updated. This runs
        /// the Dalrania.MediaCenter.RefreshApplications.exe executable that actually notifies the 
        /// Windows Media Center app.
        /// </summary>
        public static void NotifyUpdated()
        {
            // Read the configuration as needed because the installation location may
            // change over time with new versions.
            if (null == InstallPath)
            {
                // The configuration is opened read-only. After the first read the path stays
                // cached for the life of the process, so later calls do not go back to the
                // registry.
                using (Collections.Node serviceConfiguration = Collections.RegistryNode.Create(
                    Registry.LocalMachine,
                    @"SOFTWARE\Dalrania\Dalrania.MediaCenter.Service",
                    false))
                {
                    InstallPath = (string)serviceConfiguration.Attributes["InstallPath"];
                }
            }

            // The refresher is launched from the service's LocalSystem context into the current
            // user's session, with no arguments.
            Shell.ExecuteProcessFromLocalSystemForCurrentUser(
                Path.Combine(InstallPath, "Dalrania.MediaCenter.RefreshApplications.exe"),
                "");
        }

        public MediaCenterServer()
        {
        }
    }
}
