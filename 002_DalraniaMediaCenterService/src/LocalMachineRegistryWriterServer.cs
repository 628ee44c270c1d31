/*
 * Lets remote callers open writable HKLM subkeys, but only paths listed in the RegisteredKeys
 * value under the service's LocalMachineRegistryServer key. Start publishes the type as a
 * SingleCall remoting endpoint, so each call gets a fresh instance. The interface method forwards
 * to the static GetKey, which rereads the allow-list, matches the requested path and opens the
 * key.
 */
using Microsoft.Win32;
using System;
using System.Runtime.Remoting;

namespace Dalrania.MediaCenter.Service
{
    internal class LocalMachineRegistryWriterServer : MarshalByRefObject,
        Remoting.ILocalMachineRegistryWriter
    {
        internal LocalMachineRegistryWriterServer()
        {
        }

        /// <summary>
        /// The allow-list is read on every call, so edits to RegisteredKeys apply without a
        /// restart.
        /// </summary>
        private static RegistryKey GetKey(string registeredKeyPath)
        {
            RegistryKey registeredKeys =
                Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Dalrania\Dalrania.MediaCenter.Service\LocalMachineRegistryServer");
            string[] keys = null;
            if (registeredKeys != null)
            {
                try
                {
                    // A multi-string value lists several paths, and a string or expandable string
                    // counts as a one-entry list. Any other kind leaves keys null, so the request
                    // is refused.
                    switch (registeredKeys.GetValueKind("RegisteredKeys"))
                    {
                        case RegistryValueKind.MultiString:
                            keys = (string[])registeredKeys.GetValue("RegisteredKeys");
                            break;
                        case RegistryValueKind.String:
                        case RegistryValueKind.ExpandString:
                            keys = new string[] { (string)registeredKeys.GetValue("RegisteredKeys") };
                            break;
                    }
                }
                finally
                {
                    registeredKeys.Close();
                }
            }

            if (keys != null)
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    // Whole-path match ignoring case: "software\a" matches "SOFTWARE\A", but a
                    // subkey of a listed path does not.
                    if (string.Compare(keys[i], registeredKeyPath, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Creates the key if absent; the caller receives it open and must close
                        // it.
                        return Registry.LocalMachine.CreateSubKey(registeredKeyPath);
                    }
                }
            }

            // Reached when the list key is absent, the value has another kind, or no entry
            // matches.
            throw new NotSupportedException(
                "This registry key is not published by this service: " + registeredKeyPath);
        }

        public static void Start()
        {
            try
            {
                RemotingConfiguration.RegisterWellKnownServiceType(
                    typeof(LocalMachineRegistryWriterServer),
                    "LocalMachineRegistryWriter",
                    WellKnownObjectMode.SingleCall);
                MediaCenterSupportService.Current.Log("Local machine registry server started.");
            }
            catch (Exception ex)
            {
                // Failure is only logged, so the service keeps running without this endpoint.
                MediaCenterSupportService.Current.Log("Could not start local machine registry server.", ex);
            }
        }

        RegistryKey Remoting.ILocalMachineRegistryWriter.GetKey(string registeredKeyPath)
        {
            return GetKey(registeredKeyPath);
        }
    }
}
