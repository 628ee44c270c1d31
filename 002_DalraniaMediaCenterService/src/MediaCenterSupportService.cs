/*
 * Runs a Windows service that writes every lifecycle event to the Windows event log and keeps a
 * per-machine client ID under HKLM. The constructor stores the instance in a static field, so
 * other code can reach it through Current. On start it removes stale configuration, asks the
 * firewall helper to admit the running application, registers an IPC remoting channel and then
 * starts two servers. Every Log overload ends in the three-argument one, which puts the name of
 * the calling method, found by walking the stack, in front of the message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;

using Dalrania.Collections;
using Microsoft.Win32;

namespace Dalrania.MediaCenter.Service {
    public class MediaCenterSupportService : ServiceBase {    
        private const string RegistryRoot = @"SOFTWARE\Dalrania\Dalrania.MediaCenter.Service\";
        /// <summary>
        /// Holds the most recently constructed instance; Current returns null until the constructor
        /// has run.
        /// </summary>
        private static MediaCenterSupportService _current;

        private Guid _clientID = Guid.Empty;
        public readonly ProductsWebService.Products ProductsWebService;

        public MediaCenterSupportService() {
            // These flags tell the service control manager to deliver power, session, pause,
            // shutdown and stop requests to the overrides below.
            CanHandlePowerEvent = true;
            CanHandleSessionChangeEvent = true;
            CanPauseAndContinue = true;
            CanShutdown = true;
            CanStop = true;
            ServiceName = "Dalrania.MediaCenter.Service";

            // Created once per instance; ClientID uses it to request a new ID when none is stored.
            ProductsWebService = new ProductsWebService.Products();

            _current = this;
        }

        /// <summary>
        /// Because of Conditional, calls to this method and the evaluation of their arguments are
        /// removed from non-DEBUG builds.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Debug(string source, string message) {
            System.Diagnostics.Debug.WriteLine(source+"\r\n    "+message+"\r\n");
        }

        public Guid ClientID {
            // One caller at a time, so the ID obtained is the one kept and stored.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get {
                // Lookup order: the cached field, then the ClientID value under SOFTWARE\Dalrania,
                // then the web service. If the web call throws, a random Guid is used instead.
                if (_clientID == Guid.Empty) {                    
                    using (Node registry = RegistryNode.Create(Registry.LocalMachine, @"SOFTWARE\Dalrania", false)) {
                        _clientID = new Guid((string)registry.GetAttribute("ClientID", _clientID));
                    }
                }
                if (_clientID == Guid.Empty) {
                    try {
                        _clientID = ProductsWebService.CreateClientID();
                        Log("Obtained client ID: {0} from {1}", _clientID, ProductsWebService.Url);
                    } catch (Exception exception) {
                        Log("Error obtaining ClientID", exception);
                        _clientID = Guid.NewGuid();
                    }
                    // Whichever way it was obtained, the new ID is written back, so later calls
                    // and later runs read it from the registry.
                    using (Node registry = RegistryNode.Create(Registry.LocalMachine, @"SOFTWARE\Dalrania", true)) {
                        registry.SetAttribute("ClientID", _clientID);
                    }
                }
                return _clientID;
            }
        }

        public static MediaCenterSupportService Current {
            get {
                return _current;
            }
        }

        /// <summary>
        /// Starts at frame 1 to skip this method, then skips frames for methods named Log on this
        /// type. For example, OnStart calling Log("Starting...") passes through two Log overloads
        /// and yields "MediaCenterSupportService.OnStart()".
        /// </summary>
        private string DeriveLogSource() {
            for (int i = 1; ; i++) {
                StackFrame stackFrame = new StackFrame(i, true);
                if (stackFrame == null) {
                    return "Unknown";
                }
                MethodBase method = stackFrame.GetMethod();
                if (!(method.DeclaringType == GetType() && method.Name == "Log")) {
                    return method.DeclaringType.Name + "." + method.Name + "()";
                }
            }
        }

        private Node GetConfiguration(bool writable) {
            return RegistryNode.Create(Registry.LocalMachine, RegistryRoot, writable);
        }

        /// <summary>
        /// If the child key is missing and a read-only node was requested, the key is first created
        /// through a separately opened writable root. The root is then opened again, so the
        /// returned node includes the new child.
        /// </summary>
        internal Node GetConfiguration(string name, bool writable) {
            Node root = GetConfiguration(writable);
            if (root.HasChild(name)) {
                return root[name];
            }
            if (!writable) {
                using (Node rootWriteable = GetConfiguration(true)) {
                    rootWriteable.AddChild(name);
                }
            }
            return GetConfiguration(writable)[name];
        }

        /// <summary>
        /// Its only change is deleting the Servlets subkey. Any exception is logged rather than
        /// rethrown, so startup continues.
        /// </summary>
        protected void LoadConfiguration() {
            Log("Loading configuration...");
            try {

                using (Node config = GetConfiguration(true)) {
                    if (config != null && config.HasChild("Servlets")) {
                        //clear old servlet setting
                        config.RemoveChild("Servlets");
                    }
                }


            } catch (Exception exception) {
                Log("Error loading configuration", exception);
            }
        }

        protected internal void Log(string message) {
            Log(message, EventLogEntryType.Information);
        }

        protected internal void Log(string format, params object[] args) {
            Log(string.Format(format, args), EventLogEntryType.Information);
        }

        protected internal void Log(string message, EventLogEntryType type) {
            Log(ServiceName, message, type);
        }

        /// <summary>
        /// Walks the InnerException chain and appends each message and stack trace, with a marker
        /// line between levels. The whole text is logged as a single Error entry.
        /// </summary>
        protected internal void Log(string message, Exception ex) {
            StringBuilder builder = new StringBuilder(message);
            builder.AppendLine();
            while (ex != null) {
                builder.AppendLine(ex.Message);
                builder.AppendLine(ex.StackTrace);
                ex = ex.InnerException;
                if (ex != null) {
                    builder.AppendLine("--- Inner Exception ---");
                }
            }
            Log(builder.ToString(), EventLogEntryType.Error);
        }

        /// <summary>
        /// Here source is the event log source name, and the default overloads pass ServiceName.
        /// The message is prefixed with the caller name, a line break and a tab before it goes to
        /// the debug output and the event log.
        /// </summary>
        protected internal void Log(string source, string message, EventLogEntryType type) {
            message = DeriveLogSource() + "\r\n\t" + message;
            Debug(source, message);
            EventLog.WriteEntry(source, message, type);
        }

        protected override void OnContinue() {
            Log("Continuing...");
            base.OnContinue();
            Log("Continued.");
        }

        protected override void OnPause() {
            Log("Pausing...");
            base.OnPause();
            Log("Paused.");
        }

        /// <summary>
        /// Both entries are written before base.OnPowerEvent runs, and its result is what the
        /// service control manager receives.
        /// </summary>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus) {
            Log("Handling power event " + powerStatus + "...");

            Log("Power event " + powerStatus + " handled.");
            return base.OnPowerEvent(powerStatus);
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription) {
            Log("Handling session change event " + changeDescription + "...");
            base.OnSessionChange(changeDescription);
            Log("Session change event " + changeDescription + " handled.");

        }

        protected override void OnShutdown() {
            Log("Shutting down...");
            base.OnShutdown();
            Log("Shut down.");
        }

        /// <summary>
        /// Order matters: configuration, firewall and channel come before the servers start.
        /// Failures in the first three are logged and skipped, but the two Start calls sit outside
        /// any try, so an exception there escapes OnStart.
        /// </summary>
        protected override void OnStart(string[] args) {
            Log("Starting...");

            LoadConfiguration();

            Log("Openning firewall...");
            try {
                Dalrania.Windows.Firewall.AddExecutingApplication();
            } catch (Exception exception) {
                Log("Error openning firewall", exception);
            }

            Log("Starting remoting servers...");
            try {
                // The port name is the service name, and only members of the Users group may
                // connect. The channel is secure, and clients may be impersonated by the server.
                Dictionary<string,object> properties = new Dictionary<string,object>();
                properties["authorizedGroup"] = "Users";
                properties["includeVersions"] = false;
                properties["name"] = "Dalrania.MediaCenter.Service";
                properties["portName"] = "Dalrania.MediaCenter.Service";
                properties["secure"] = true;
                properties["strictBinding"] = false;
                properties["tokenImpersonationLevel"] = TokenImpersonationLevel.Impersonation;
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                // Low restricts deserialization of incoming remoting messages to the basic set of
                // types.
                serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
                BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
                IpcChannel channel = new IpcChannel(properties, clientProvider, serverProvider);
                ChannelServices.RegisterChannel(channel, false);
                Log("Remoting server started...");                
            } catch (Exception exception) {
                Log("Error starting remoting server", exception);
            }

            RegisteredProductsServer.Start();
            LocalMachineRegistryWriterServer.Start();

            base.OnStart(args);

            Log("Started.");

        }

        /// <summary>
        /// Only writes the two log entries; nothing started in OnStart is shut down here.
        /// </summary>
        protected override void OnStop() {
            Log("Stopping...");
            Log("Stopped.");
        }


    }
}
