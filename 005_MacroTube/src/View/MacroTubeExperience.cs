/*
 * Application class for the Media Center add-in: it names the app, creates its settings, and
 * drives start-up navigation. Launch either opens the settings page directly or queues
 * LoadServices and shows the services page. LoadServices initializes the shared model from the
 * Providers folder and hands its service list to VideoServiceChoice. A change of the chosen index
 * is re-announced as a change of CurrentVideoService, so views bound to it refresh.
 */
using System;
using System.Collections.Generic;

using System.IO;

using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;

using Dalrania;
using Dalrania.MediaCenter.UI;

using MacroTube.Model;

namespace MacroTube.View
{
    public class MacroTubeExperience : Dalrania.MediaCenter.UI.Experience
    {
        private static readonly Guid _appID = new Guid("67D3B81C-83CD-4e92-A0A3-453AF26B0125");
        private Choice _videoServiceChoice;
        
        public MacroTubeExperience()
            : base()
        {
            Library.URI = @"resx://MacroTube/MacroTube.Resources/Library";

            _videoServiceChoice = new Choice();
            // Subscribed once here, so every later selection change is forwarded as a
            // CurrentVideoService change.
            _videoServiceChoice.PropertyChanged +=new PropertyChangedEventHandler(VideoServiceChoice_PropertyChanged);
        }

        #region Experience Implementation

        protected override string AppCompany
        {
            get { return "Dalrania"; }
        }

        protected override Guid AppID
        {
            get { return _appID; }
        }

        protected override string AppName
        {
            get { return "MacroTube"; }
        }

        protected override Version AppVersion
        {
            // The reported version follows the assembly's own version number.
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version; }
        }

        protected override SettingsBase CreateSettings()
        {
            return new MacroTubeSettings(this);
        }

        /// <summary>
        /// Hides the base Current with a typed version; it is null when the running experience is
        /// not this class.
        /// </summary>
        public new static MacroTubeExperience Current
        {
            get { return Experience.Current as MacroTubeExperience; }
        }

        #endregion

        public VideoService CurrentVideoService
        {
            // Null when nothing is chosen or when the chosen option is not a VideoService.
            get { return VideoServiceChoice.Chosen as VideoService; }
        }

        public void EditProviders()
        {
            History.Go("ManageProvidersPage", new Dictionary<String, Object>() { { "Context", new ManageProvidersPageContext() } });
        }

        public MacroTubeModel Model
        {
            get { return MacroTubeModel.Current; }
        }

        

        protected override void Launch()
        {
            base.Launch();

            // Check for context
            if (Host.ApplicationContext.EntryPointInfo.ContainsKey("Context"))
            {
                // An entry point launched with the Context value "<settings>" skips service
                // loading and opens only the settings page.
                string context = (string)Host.ApplicationContext.EntryPointInfo["Context"];

                if (context == "<settings>")
                {
                    History.Go("SettingsPage");
                    return;
                }
            }

            // Loading is queued before navigating, so the services page appears first and fills in
            // once VideoServiceChoice changes.
            Experience.ExecuteOnWorkerThread(new EmptyDelegate(LoadServices));

            History.Go("ServicesPage");
        }

        private void LoadServices()
        {
            // The work is marshalled back onto the application thread, so model initialization and
            // the option update both run there rather than on the worker.
            Experience.ExecuteOnApplicationThread(delegate()
            {
                Model.Initialize(Path.Combine(Settings.SharedDataPath, "Providers"));

                VideoServiceChoice.Options = VideoServices;
                // Tells bindings on VideoServiceChoice to re-read it now that its options are set.
                FirePropertyChanged("VideoServiceChoice");
            });
        }

        protected override void OnReady()
        {
            base.OnReady();

            Experience.ExecuteOnWorkerThread(delegate()
            {
                // The update check runs on a worker thread so it does not hold up the ready UI.
                Settings.PerformUpdateCheck(false);
            });

        }

        /// <summary>
        /// When Media Center switches its media experience, attaches change handlers to the new
        /// experience and to its transport; the transport handler only logs.
        /// </summary>
        private void MediaCenterEnvironment_PropertyChanged(IPropertyObject sender, string property)
        {
            Debug("MediaCenterEnvironment_PropertyChanged: {0}", property);

            switch (property)
            {
                case "MediaExperience":
                    MediaExperience experience = AddInHost.Current.MediaCenterEnvironment.MediaExperience;
                    Debug("New Experience: {0}", experience);

                    if (experience != null)
                    {
                        experience.PropertyChanged += new PropertyChangedEventHandler(mediaExperience_PropertyChanged);
                        MediaTransport transport = experience.Transport;

                        if (transport != null)
                        {
                            transport.PropertyChanged += new PropertyChangedEventHandler(mediaTransport_PropertyChanged);
                        }
                    }
                    break;
            }
        }

        private void mediaExperience_PropertyChanged(IPropertyObject sender, string property)
        {
            Debug("MediaExperience_PropertyChanged: {0}", property);

            // Reads the current transport again on each experience change and attaches the logging
            // handler to it.
            MediaExperience experience = AddInHost.Current.MediaCenterEnvironment.MediaExperience;

            if (experience != null)
            {
                MediaTransport transport = experience.Transport;
                if (transport != null)
                {
                    transport.PropertyChanged += new PropertyChangedEventHandler(mediaTransport_PropertyChanged);
                }
            }
        }

        private void mediaTransport_PropertyChanged(IPropertyObject sender, string property)
        {
            Debug("MediaTransport_PropertyChanged: {0}", property);
        }

        public MacroTubeSettings Settings
        {
            get { return GetSettings() as MacroTubeSettings; }
        }

        public Choice VideoServiceChoice
        {
            get { return _videoServiceChoice; }
        }

        public ListDataSet<VideoService> VideoServices
        {
            get
            {
                // Taken from the shared model, so the list holds whatever Model.Initialize loaded.
                return Model.VideoServices;
            }
        }

        private void VideoServiceChoice_PropertyChanged(IPropertyObject sender, string property)
        {
            switch (property)
            {
                case "ChosenIndex":
                    FirePropertyChanged("CurrentVideoService");
                    break;
            }
        }
    }
}
