using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Dalrania.MediaCenter.UI;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Microsoft.Win32;

namespace Dalrania.Tests
{
    /// <summary>
    /// The one experience a process may hold, launched on the host stand-in's application thread
    /// as Media Center launches an add-in, after setup's registry values are written.
    /// </summary>
    public class TestExperience : Experience
    {
        protected override string AppCompany { get { return "DalraniaTests"; } }
        protected override Guid AppID { get { return new Guid("5b1f3c0e-7a0c-4d5e-9a55-0c5e2b7d9f11"); } }
        protected override string AppName { get { return "Framework"; } }
        protected override Version AppVersion { get { return new Version(1, 2, 3, 0); } }
        protected override bool UseAutomaticUpdateService { get { return false; } }
    }

    public static class UIHost
    {
        public static readonly TestExperience Experience;

        static UIHost()
        {
            Sandbox.Ensure();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DalraniaTests\Framework"))
            {
                key.SetValue("InstallPath", Sandbox.NewFolder());
                key.SetValue("IsDevelopmentEnvironment", 0, RegistryValueKind.DWord);
            }
            TestExperience launched = AppThread.Run(() =>
            {
                TestExperience experience = new TestExperience();
                ((IAddInModule)experience).Initialize(new Dictionary<string, object>(), new Dictionary<string, object>());
                ((IAddInEntryPoint)experience).Launch(new AddInHost(new Dictionary<string, object>()));
                return experience;
            });
            AppThread.WaitFor(() => launched.State == ExperienceState.Active && !AppThread.IsBusy(launched));
            Experience = launched;
        }

        public static bool IsBusy
        {
            get { return AppThread.IsBusy(Experience); }
        }

        public static T Run<T>(Func<T> function) { return AppThread.Run(function); }
        public static void Run(Action action) { AppThread.Run(action); }
        public static void WaitFor(Func<bool> condition) { AppThread.WaitFor(condition); }
    }

    /// <summary>Runs work on the host stand-in's application thread, which the tests start.</summary>
    public static class AppThread
    {
        static AppThread()
        {
            new Thread(Application.Run) { IsBackground = true }.Start();
        }

        /// <summary>Experience.Busy, which only markup reaches.</summary>
        public static bool IsBusy(Experience experience)
        {
            return (bool)typeof(Experience).GetProperty("Busy", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(experience, null);
        }

        /// <summary>Runs the function on the application thread and returns its result.</summary>
        public static T Run<T>(Func<T> function)
        {
            T result = default(T);
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                Application.DeferredInvoke(delegate
                {
                    try { result = function(); }
                    catch (Exception x) { error = x; }
                    done.Set();
                }, TimeSpan.Zero);
                if (!done.WaitOne(TimeSpan.FromSeconds(30))) throw new TimeoutException();
            }
            if (error != null) throw new Exception("On the application thread", error);
            return result;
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
    }
}
