/*
 * Manages the add-in's settings across two stores. Per-user values live in a settings node.
 * Entry-point enablement lives in the local-machine registry. On load, the Videos entry point's
 * Enabled flag is read from the registry and copied into ShowInVideosCurrent, so Changed can
 * report a pending toggle. On save, the start-menu, settings and Videos entry points are written
 * through the registry writer service when it is available, and the node attributes are written
 * after that. A five-option Choice is kept in step with NumberOfRecentSearchesToDisplay, offset by
 * one. PerformUpdateCheck compares the assembly version with the version a web service returns and
 * can install an upgrade.
 */
using System;

using System.IO;
using Microsoft.Win32;

using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;

using Dalrania;
using Dalrania.Collections;
using Dalrania.MediaCenter.Remoting;
using Dalrania.MediaCenter.UI;

namespace MacroTube.View
{
    public class MacroTubeSettings : SettingsBase
    {
        /// <summary>
        /// On save, each entry point listed here gets an Enabled value taken from ShowOnStartMenu.
        /// </summary>
        private static readonly string[] StartMenuEPIDs = new string[] { "{714D0272-3B98-4D7D-BF24-9A5E998D5432}" };

        private static readonly PropertyKey<bool> ShowInVideosKey = new PropertyKey<bool>("ShowInVideos", true);
        private static readonly PropertyKey<bool> ShowInVideosCurrentKey = new PropertyKey<bool>("ShowInVideosCurrent", true);
        private static readonly PropertyKey<bool> CheckForUpdatesKey = new PropertyKey<bool>("CheckForUpdates", true);
        private static readonly PropertyKey<DateTime> LastUpdateCheckKey = new PropertyKey<DateTime>("LastUpdateCheck", DateTime.MinValue);
        /// <summary>
        /// The -1 here is replaced on load, where a missing attribute gives 3.
        /// </summary>
        private static readonly PropertyKey<int> NumberOfRecentSearchesToDisplayKey = new PropertyKey<int>("NumberOfRecentSearchesToDisplay", -1);
        private static readonly PropertyKey<bool> UseGoogleSearchSuggestionsKey = new PropertyKey<bool>("UseGoogleSearchSuggestions", true);

        private const string MoreProgramsEPID = "{F58D8ABA-3610-49ab-B785-C2E30F487C05}";
        private const string VideosEPID = "{0B68058A-7FDD-4600-95E0-C845C0567425}";
        private const string SettingsEPID = "{CE16A676-2200-45dd-B8E1-339B58AEEDA1}";

        /// <summary>
        /// Option i (zero-based) stands for i + 1 recent searches, so option 0 means 1 and option 4
        /// means 5.
        /// </summary>
        private Choice _numberOfRecentSearchesToDisplayChoice;

        /// <summary>
        /// The five options are localization keys. ChosenChanged is wired here so that a selection
        /// in the UI writes back to NumberOfRecentSearchesToDisplay.
        /// </summary>
        public MacroTubeSettings(MacroTubeExperience experience)
            : base(experience)
        {
            ListDataSet<string> options = new ListDataSet<string>();
            options.Add("#Settings_Search_Display_1_Title");
            options.Add("#Settings_Search_Display_2_Title");
            options.Add("#Settings_Search_Display_3_Title");
            options.Add("#Settings_Search_Display_4_Title");
            options.Add("#Settings_Search_Display_5_Title");

            _numberOfRecentSearchesToDisplayChoice = new Choice();
            _numberOfRecentSearchesToDisplayChoice.Options = options;
            _numberOfRecentSearchesToDisplayChoice.ChosenChanged += new EventHandler(NumberOfRecentSearchesToDisplayChoice_ChosenChanged);
        }

        /// <summary>
        /// Also reports a change when ShowInVideos differs from the value read at load, even if the
        /// base class sees no change.
        /// </summary>
        public override bool Changed
        {
            get
            {
                if (this.ShowInVideos != this.ShowInVideosCurrent) return true;
                return base.Changed;
            }
        }

        public bool CheckForUpdates
        {
            get { return CheckForUpdatesKey[this]; }
            set { CheckForUpdatesKey[this] = value; }
        }

        public DateTime LastUpdateCheck
        {
            get { return LastUpdateCheckKey[this]; }
            set { LastUpdateCheckKey[this] = value; }
        }

        public int NumberOfRecentSearchesToDisplay
        {
            get { return NumberOfRecentSearchesToDisplayKey[this]; }
            set { NumberOfRecentSearchesToDisplayKey[this] = value; }
        }

        public Choice NumberOfRecentSearchesToDisplayChoice
        {
            get { return _numberOfRecentSearchesToDisplayChoice; }
        }

        public bool ShowInVideos
        {
            get { return ShowInVideosKey[this]; }
            set { ShowInVideosKey[this] = value; }
        }

        /// <summary>
        /// Snapshot of the registry value taken in OnSharedLoad, and set only there. Changed
        /// compares ShowInVideos against it.
        /// </summary>
        private bool ShowInVideosCurrent
        {
            get { return ShowInVideosCurrentKey[this]; }
            set { ShowInVideosCurrentKey[this] = value; }
        }

        public bool UseGoogleSearchSuggestions
        {
            get { return UseGoogleSearchSuggestionsKey[this]; }
            set { UseGoogleSearchSuggestionsKey[this] = value; }
        }

        protected override string StartMenuCaption
        {
            get { return "#StartMenu_Caption"; }
        }

        protected override string StartMenuCategory
        {
            get { return @"Dalrania\MacroTube"; }
        }

        /// <summary>
        /// Returns early unless forced or the last recorded check is more than three days old. The
        /// web-service call runs synchronously, and its exceptions, like a version string the
        /// Version constructor can't parse, reach the caller. LastUpdateCheck is advanced only
        /// inside the idle callback, which runs only when a newer version is found.
        /// </summary>
        public void PerformUpdateCheck(bool force)
        {
            Debug("--- CHECKING FOR UPDATES: {0}, {1}, {2} ---", LastUpdateCheck, DateTime.Now.AddDays(-3),
                LastUpdateCheck > DateTime.Now.AddDays(-3)
                );

            // Example: with the last check at noon two days ago, LastUpdateCheck is later than now
            // minus three days, so an unforced call returns here.
            if (!force && LastUpdateCheck > DateTime.Now.AddDays(-3)) return;

            MacroTubeWebService.MacroTubeService webService = new MacroTubeWebService.MacroTubeService();
            MacroTubeWebService.ApplicationVersion version = webService.GetApplicationVersion(false);

            Version thisVersion = this.GetType().Assembly.GetName().Version;
            Version thatVersion = new Version(version.Version);

            Debug("--- VERSION CHECK: {0} => {1} ---", thisVersion, thatVersion);
            if (thisVersion < thatVersion)
            {
                Debug("--- NEW VERSION DETECTED: {0}, {1} ---", thatVersion,
                    MacroTubeExperience.Current.Model.GetDevelopmentUrl(version.UpdateUrl)
                    );

                // The timestamp is saved before the dialog is shown, so "Remind me later" still
                // postpones the next unforced check by three days.
                Experience.ExecuteOnIdle(delegate()
                {
                    // Only update Last Update Check IF not a forced check.
                    if (!force)
                    {
                        LastUpdateCheck = DateTime.Now;
                        this.Save();
                    }

                    // Returns unless Yes is chosen; the second button is a plain text label.
                    if (AddInHost.Current.MediaCenterEnvironment.Dialog("A new version of MacroTube is available. Would you like to download and install it now?", "NEW VERSION AVAILABLE",
                        new object[] { DialogButtons.Yes, "Remind me later" }, -1, true, null) != DialogResult.Yes) return;

                    try
                    {
                        // The install URL goes through GetDevelopmentUrl as well. Install failures
                        // are only logged, and the completion dialog is not shown.
                        AddInHost.Current.ApplicationContext.InstallApplication(MacroTubeExperience.Current.Model.GetDevelopmentUrl(version.UpdateUrl), InstallationOptions.UpgradeSystem);
                        AddInHost.Current.MediaCenterEnvironment.Dialog("A new version of MacroTube has been installed. You will need to restart MacroTube for the changes to take effect.", "INSTALLATION COMPLETE", DialogButtons.Ok, -1, true);
                    }
                    catch (Exception e)
                    {
                        Debug("*** ERROR INSTALLING UPDATE ***", e);
                    }
                });
            }
        }

        protected override void OnPropertyChanged(string property)
        {
            base.OnPropertyChanged(property);

            switch (property)
            {
                case "NumberOfRecentSearchesToDisplay":
                    // Maps the stored count to a zero-based index, so 3 selects option 2; this is
                    // the inverse of the ChosenChanged handler.
                    NumberOfRecentSearchesToDisplayChoice.ChosenIndex = NumberOfRecentSearchesToDisplay - 1;
                    break;
            }
        }

        /// <summary>
        /// Reads from two sources: the Videos entry point from the local-machine registry, where a
        /// missing value defaults to "True", and the rest from the node, with defaults true,
        /// MinValue, 3 and true.
        /// </summary>
        protected override void OnSharedLoad(Node node)
        {
            base.OnSharedLoad(node);

            // Retrieve state from the LocalMachine registry.
            using (Node localMachineVideos = RegistryNode.Create(Registry.LocalMachine, Path.Combine(EntryPointsRootPath, VideosEPID), false))
            {
                this.ShowInVideos = (bool)localMachineVideos.GetAttribute("Enabled", "True");
                // Copies the loaded value into the snapshot that Changed compares against.
                this.ShowInVideosCurrent = this.ShowInVideos;
            }

            this.CheckForUpdates = (bool)node.GetAttribute("CheckForUpdates", true);
            this.LastUpdateCheck = (DateTime)node.GetAttribute("LastUpdateCheck", DateTime.MinValue);
            this.NumberOfRecentSearchesToDisplay = (int)node.GetAttribute("NumberOfRecentSearchesToDisplay", 3);
            this.UseGoogleSearchSuggestions = (bool)node.GetAttribute("UseGoogleSearchSuggestions", true);
        }

        /// <summary>
        /// Writes the registry first and the node attributes last. The registry writes need the
        /// writer service, and each group has its own error handling, so one failing group does not
        /// block the others.
        /// </summary>
        protected override void OnSharedSave(Node node)
        {
            base.OnSharedSave(node);

            // Save state to the LocalMachine registry.
            RegistryKey localMachine = null;

            try
            {
                // When the service is unavailable or GetKey throws, localMachine stays null, and
                // both the start-menu and settings blocks below are skipped.
                if (LocalMachineRegistryWriter.IsServiceAvailable)
                {
                    try
                    {
                        localMachine = LocalMachineRegistryWriter.GetKey(StartMenuCategoryPath);
                    }
                    catch (Exception e)
                    {
                        Debug("Error acquiring start menu category key", e);
                    }
                }

                RegistryKey key;

                // Attempt to save the start menu entry to the localMachine registry.
                if (localMachine != null)
                {
                    for (int i = 0; i < StartMenuEPIDs.Length; i++)
                    {
                        // Each entry's Enabled is written as the text form of ShowOnStartMenu,
                        // "True" or "False".
                        key = localMachine.CreateSubKey(StartMenuEPIDs[i]);
                        try
                        {
                            key.SetValue("Enabled", ShowOnStartMenu.ToString(), RegistryValueKind.String);
                        }
                        finally
                        {
                            if (key != null) key.Dispose();
                        }
                    }
                }

                // Disable the main start-menu EP within the Video category as this is not valid any more.
                if (localMachine != null)
                {
                    for (int i = 1; i < StartMenuEPIDs.Length; i++)
                    {
                        key = localMachine.CreateSubKey(StartMenuEPIDs[i]);
                        try
                        {
                            key.SetValue("Enabled", false.ToString(), RegistryValueKind.String);
                        }
                        finally
                        {
                            if (key != null) key.Dispose();
                        }
                    }
                }

                // Attempt to save the settings menu entry to the localMachine registry.
                if (localMachine != null)
                {
                    try
                    {
                        // The settings entry point is always written as disabled, with a localized
                        // description and a lower-cased localized title.
                        key = localMachine.CreateSubKey(SettingsEPID);
                        try
                        {
                            key.SetValue("Context", "<settings>", RegistryValueKind.String);
                            key.SetValue("Description", Localization.LookupOrTranslate("#StartMenu_SettingsDescription"), RegistryValueKind.String);
                            key.SetValue("Enabled", false.ToString(), RegistryValueKind.String);
                            key.SetValue("Timestamp", 4, RegistryValueKind.DWord);
                            key.SetValue("Title", Localization.LookupOrTranslate("#StartMenu_SettingsCaption").ToLower(), RegistryValueKind.String);
                        }
                        finally
                        {
                            if (key != null) key.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        Debug("Error updating settings start menu item", e);
                    }
                }
                if (LocalMachineRegistryWriter.IsServiceAvailable)
                {
                    try
                    {
                        // If the Videos subkey is missing, OpenSubKey returns null and the
                        // exception from SetValue is caught and logged below.
                        using (RegistryKey entryPoints = LocalMachineRegistryWriter.GetKey(EntryPointsRootPath))
                        {
                            key = entryPoints.OpenSubKey(VideosEPID, true);
                            try
                            {
                                key.SetValue("Enabled", ShowInVideos.ToString(), RegistryValueKind.String);
                            }
                            finally
                            {
                                if (key != null) key.Dispose();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug("Error updating the videos entry point", e);
                    }
                }

                // Runs whether or not any registry write happened.
                Experience.Current.Environment.NotifyApplicationChanges();
            }
            finally
            {
                // Closed here, so the key is released even if a write or the notification throws.
                if (localMachine != null) localMachine.Close();
            }

            // Save to local file system as well.
            node.Attributes["CheckForUpdates"] = CheckForUpdates;
            // These node writes run only if the registry block above did not throw; errors caught
            // inside it do not stop them.
            node.Attributes["LastUpdateCheck"] = LastUpdateCheck;
            node.Attributes["NumberOfRecentSearchesToDisplay"] = NumberOfRecentSearchesToDisplay;
            node.Attributes["UseGoogleSearchSuggestions"] = UseGoogleSearchSuggestions;
        }

        private void NumberOfRecentSearchesToDisplayChoice_ChosenChanged(object sender, EventArgs e)
        {
            // Converts the zero-based selection back to a count, so index 0 stores 1.
            NumberOfRecentSearchesToDisplay = NumberOfRecentSearchesToDisplayChoice.ChosenIndex + 1;
        }
    }
}
