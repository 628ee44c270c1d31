/*
 * Checks MacroTube's settings handling. Leaving the settings page with changes asks whether to
 * save them, and the answer saves or restores them. A newer package on the web server is offered
 * and installed, and each start registers MacroTube with the support service. SettingsBack copies
 * what the page's markup does. It queues a dialog answer, goes to SettingsPage, hooks a one-time
 * ConfirmBack handler that calls Settings.ConfirmBack, goes back, and waits until the host is idle
 * and ConfirmBack is off again.
 */
using System;
using System.IO;
using System.Linq;
using Dalrania.MediaCenter.Remoting;
using MacroTube.View;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.Win32;
using Xunit;

namespace Dalrania.Tests
{
    [Collection("Experience")]
    public class SettingsTests
    {
        private static readonly string SettingsFile = Path.Combine(UIHost.SharedData, "Settings.xml");

        /// <summary>The settings page's back: its markup routes History's ConfirmBack to Settings.ConfirmBack.</summary>
        private static void SettingsBack(DialogResult? answer)
        {
            MediaCenterEnvironment environment = AddInHost.Current.MediaCenterEnvironment;
            // A null answer queues nothing. It is used for a back with no changes, where no dialog
            // is expected.
            if (answer != null) environment.DialogAnswers.Enqueue(answer.Value);
            UIHost.Run(() =>
            {
                UIHost.Experience.History.Go("SettingsPage");
                var confirm = UIHost.Experience.History.ConfirmBack;
                EventHandler handler = null;
                // The handler removes itself before calling Settings.ConfirmBack, so a later back
                // never calls it twice.
                handler = (sender, e) => { confirm.Invoked -= handler; UIHost.Experience.Settings.ConfirmBack(); };
                confirm.Invoked += handler;
                confirm.Available = true;
                UIHost.Experience.History.Back();
            });
            UIHost.WaitFor(() => !UIHost.IsBusy && !UIHost.Experience.History.ConfirmBack.Available);
        }

        [Fact]
        public void ChangedSettingsAreSavedOnYesAndRestoredOnNo()
        {
            MacroTubeSettings settings = UIHost.Experience.Settings;
            MediaCenterEnvironment environment = AddInHost.Current.MediaCenterEnvironment;
            Assert.True(File.Exists(SettingsFile));
            int dialogs = environment.Dialogs.Count;
            SettingsBack(null);
            // With nothing changed, going back shows no dialog.
            Assert.Equal(dialogs, environment.Dialogs.Count);

            UIHost.Run(() =>
            {
                // ChosenIndex 4 gives NumberOfRecentSearchesToDisplay 5. Below, setting the value
                // to 2 gives index 1, so the index is the value minus one.
                settings.NumberOfRecentSearchesToDisplayChoice.ChosenIndex = 4;
                settings.UseGoogleSearchSuggestions = false;
                settings.AnimateBackground = !settings.AnimateBackground;
            });
            Assert.Equal(5, settings.NumberOfRecentSearchesToDisplay);
            // The dialog offers Yes and No. With the answer queued here, the changed values are
            // written to Settings.xml.
            SettingsBack((DialogResult)100);
            Assert.Equal("Save Changes", environment.Dialogs.Last().Caption);
            Assert.Equal(new object[] { "Yes", "No" }, (object[])environment.Dialogs.Last().Buttons);
            string saved = File.ReadAllText(SettingsFile);
            Assert.Contains("NumberOfRecentSearchesToDisplay=\"5\"", saved);
            Assert.Contains("UseGoogleSearchSuggestions=\"False\"", saved);
            string application = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Media Center\Start Menu\Applications\{67D3B81C-83CD-4E92-A0A3-453AF26B0125}";
            // Saving also writes MacroTube's Start Menu entry under HKLM, with OnStartMenu
            // following ShowOnStartMenu.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(application))
            {
                Assert.Equal("MacroTube", key.GetValue("Title"));
                Assert.Equal(settings.ShowOnStartMenu.ToString(), key.GetValue("OnStartMenu"));
                Assert.False(settings.ShowOnStartMenu);
            }
            Assert.Throws<NotSupportedException>(() => LocalMachineRegistryWriter.GetKey(@"SOFTWARE\Dalrania\Unpublished"));

            // Reloads from the file, waiting for ShowOnStartMenuAvailable before the saved values
            // are read back.
            UIHost.Run(() => UIHost.Experience.Settings.Load());
            UIHost.WaitFor(() => settings.ShowOnStartMenuAvailable);
            Assert.Equal(5, settings.NumberOfRecentSearchesToDisplay);
            Assert.False(settings.UseGoogleSearchSuggestions);

            UIHost.Run(() =>
            {
                settings.NumberOfRecentSearchesToDisplay = 2;
                settings.AnimateBackground = !settings.AnimateBackground;
            });
            Assert.Equal(1, settings.NumberOfRecentSearchesToDisplayChoice.ChosenIndex);
            // With this answer the changes are thrown away, and NumberOfRecentSearchesToDisplay
            // returns to the saved 5.
            SettingsBack((DialogResult)101);
            UIHost.WaitFor(() => settings.ShowOnStartMenuAvailable);
            Assert.Equal(5, settings.NumberOfRecentSearchesToDisplay);
            // Sets back the values this test changed and saves them, since Settings is shared
            // across the collection.
            UIHost.Run(() => { settings.NumberOfRecentSearchesToDisplay = 3; settings.UseGoogleSearchSuggestions = true; settings.ShowInVideos = !settings.ShowInVideos; });
            SettingsBack((DialogResult)100);
        }

        [Fact]
        public void ANewerVersionIsOfferedAndInstalledOnYesAtMostOnceInThreeDays()
        {
            MacroTubeSettings settings = UIHost.Experience.Settings;
            MediaCenterEnvironment environment = AddInHost.Current.MediaCenterEnvironment;
            // Waits up to 30 seconds (600 × 50 ms) until the start's own version request has
            // reached the web server, before the newer package is placed.
            for (int i = 0; i < 600 && !Sandbox.WebLog.Contains("GetApplicationVersion"); i++)
                System.Threading.Thread.Sleep(50);
            string package = Path.Combine(Sandbox.WebData, "packages", "macrotube-99.msi");
            File.WriteAllText(package, "UpgradeCode={67D3B81C-83CD-4e92-A0A3-453AF26B0125}\nProductCode={3F2A8C61-5D7E-4B90-A1C4-7E6D2B9F0A13}\nName=MacroTube\nVersion=99.0.0.0\n");
            try
            {
                int dialogs = environment.Dialogs.Count;
                // A Yes for the offer and a true for the install request are queued before the
                // check, and the wait is for two new dialogs.
                environment.DialogAnswers.Enqueue(DialogResult.Yes);
                AddInHost.Current.ApplicationContext.InstallAnswers.Enqueue(true);
                // LastUpdateCheck at MinValue makes a check due now.
                UIHost.Run(() => settings.LastUpdateCheck = DateTime.MinValue);
                settings.PerformUpdateCheck(false);
                UIHost.WaitFor(() => environment.Dialogs.Count >= dialogs + 2 && !UIHost.IsBusy);
                Assert.Equal("http://services.vendor.example/Packages/macrotube-99.msi", AddInHost.Current.ApplicationContext.Installed.Last());
                Assert.True(settings.LastUpdateCheck > DateTime.Now.AddMinutes(-1));

                // A second check right after the first shows nothing new. The captions after
                // dialogs stay the two from the first check, because an offer comes at most once
                // in three days.
                settings.PerformUpdateCheck(false);
                System.Threading.Thread.Sleep(300);
                // An empty UIHost.Run waits for the host, so work queued before it has had its
                // turn before the dialogs are read.
                UIHost.Run(() => { });
                Assert.Equal(new[] { "NEW VERSION AVAILABLE", "INSTALLATION COMPLETE" }, environment.Dialogs.Skip(dialogs).Select(d => d.Caption).ToArray());
            }
            finally
            {
                File.Delete(package);
            }
        }

        [Fact]
        public void EveryStartRegistersMacroTubeForAutomaticUpdates()
        {
            Guid macroTube = new Guid("67D3B81C-83CD-4e92-A0A3-453AF26B0125");
            UIHost.Run(() => { });
            // Removing the registration first means the condition below only holds once a new
            // start registers it again.
            if (RegisteredProducts.IsProductConfigured(macroTube)) RegisteredProducts.RemoveProduct(macroTube);
            // Starts another host of MacroTubeExperience with a script that waits for Busy False
            // and then goes back. Its condition is that MacroTube has been configured with the
            // service.
            UIHost.RunHost("MacroTube.View.MacroTubeExperience", null, "wait Busy False\n",
                () => RegisteredProducts.IsProductConfigured(macroTube), "back\n");
            IRegisteredProduct product = RegisteredProducts.GetProduct(macroTube);
            Assert.True(product.AutomaticCheck && product.AutomaticDownload && product.AutomaticUpgrade);
            Assert.Equal("MacroTube", product.Name);
            // The start also reports usage with a client ID and the assembly's version.
            Assert.Matches("USAGE [0-9a-f-]{36} " + macroTube.ToString() + " " + typeof(MacroTubeExperience).Assembly.GetName().Version, Sandbox.WebLog);
        }
    }
}
