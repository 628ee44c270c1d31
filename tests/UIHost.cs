using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Dalrania.MediaCenter.UI;
using Dalrania.Stubs;
using MacroTube.View;
using Microsoft.MediaCenter.UI;

namespace Dalrania.Tests
{
    /// <summary>
    /// MacroTube installed by the setup stand-in and started in this process through the host
    /// stand-in, as Media Center starts it from the start menu. A process holds one experience.
    /// </summary>
    public static class UIHost
    {
        public static readonly string Folder = Path.GetDirectoryName(typeof(UIHost).Assembly.Location);
        public static readonly string SharedData = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Dalrania", "MacroTube");
        public static readonly MacroTubeExperience Experience;

        static UIHost()
        {
            Install();
            ServiceHost.Ensure();
            MacroTubeExperience launched = (MacroTubeExperience)MediaCenterHost.Start(Path.Combine(Folder, "MacroTube.dll"), typeof(MacroTubeExperience).FullName, null);
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            while (!MediaCenterHost.OnApplicationThread(() => launched.State == ExperienceState.Active && !(bool)MediaCenterHost.Read("Busy") && launched.VideoServices.Count >= 2) && DateTime.UtcNow < end)
                Thread.Sleep(20);
            Experience = launched;
        }

        /// <summary>Runs setup into the sandbox registry, over fresh shared data.</summary>
        public static void Install()
        {
            Sandbox.Ensure();
            if (Directory.Exists(SharedData)) Directory.Delete(SharedData, true);
            Setup.Install(Folder, Folder);
            Sandbox.CopyFolder(Path.Combine(Sandbox.WebData, "providers"), Path.Combine(SharedData, "Providers"));
        }

        /// <summary>Experience.Busy, which only markup reaches.</summary>
        public static bool IsBusy
        {
            get { return (bool)MediaCenterHost.Read("Busy"); }
        }

        /// <summary>Runs the function on the application thread and returns its result.</summary>
        public static T Run<T>(Func<T> function)
        {
            return MediaCenterHost.OnApplicationThread(function);
        }

        public static void Run(Action action)
        {
            Run(() => { action(); return 0; });
        }

        public static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            while (!Run(condition))
            {
                if (DateTime.UtcNow > end) throw new TimeoutException();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Runs the host stand-in program on an entry point, with these commands on its standard
        /// input, and returns what it printed.
        /// </summary>
        public static string RunHost(string className, string context, string commands)
        {
            return RunHost(className, context, commands, null, null);
        }

        /// <summary>
        /// As RunHost, then, once the condition holds, the last commands before standard input
        /// closes.
        /// </summary>
        public static string RunHost(string className, string context, string commands, Func<bool> condition, string lastCommands)
        {
            Sandbox.Ensure();
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" {2} {3}",
                Path.Combine(Folder, "MediaCenterHost.exe"), Path.Combine(Folder, "MacroTube.dll"), className, context == null ? "" : "\"" + context + "\""))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(commands);
                process.StandardInput.Flush();
                DateTime end = DateTime.UtcNow.AddSeconds(30);
                while (condition != null && !condition() && DateTime.UtcNow < end)
                    Thread.Sleep(50);
                if (lastCommands != null) process.StandardInput.Write(lastCommands);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(60000)) process.Kill();
                return output;
            }
        }
    }
}
