// Stand-in for Media Center's hosting API (Microsoft.MediaCenter.Hosting and
// Microsoft.MediaCenter): the add-in entry point interfaces, the host and its environment.
// Nothing is shown or played: what the host would show is recorded where a caller can read it,
// and what a person would answer is given beforehand by the caller.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.MediaCenter.UI;

namespace Microsoft.MediaCenter.Hosting
{
    public interface IAddInModule
    {
        void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo);
        void Uninitialize();
    }

    public interface IAddInEntryPoint
    {
        void Launch(AddInHost host);
    }

    public class AddInHost
    {
        public AddInHost(Dictionary<string, object> entryPointInfo)
        {
            ApplicationContext = new ApplicationContext(entryPointInfo);
            MediaCenterEnvironment = new MediaCenterEnvironment();
            Current = this;
        }
        public static AddInHost Current { get; private set; }
        public ApplicationContext ApplicationContext { get; private set; }
        public MediaCenterEnvironment MediaCenterEnvironment { get; private set; }
    }

    public class ApplicationContext
    {
        public ApplicationContext(Dictionary<string, object> entryPointInfo)
        {
            EntryPointInfo = entryPointInfo;
            IsForegroundApplication = true;
            InstallAnswers = new Queue<bool>();
            Installed = new List<string>();
        }
        public Dictionary<string, object> EntryPointInfo { get; private set; }
        public bool IsForegroundApplication { get; set; }
        /// <summary>Whether each install the person is asked for succeeds, in order; none given is false.</summary>
        public Queue<bool> InstallAnswers { get; private set; }
        /// <summary>The addresses asked to be installed.</summary>
        public List<string> Installed { get; private set; }
        public bool InstallApplication(string url, InstallationOptions options)
        {
            Installed.Add(url);
            Console.WriteLine("INSTALL: " + url + " (" + options + ")");
            return InstallAnswers.Count > 0 && InstallAnswers.Dequeue();
        }
    }

    public enum InstallationOptions
    {
        None = 0,
        UpgradeSystem = 1,
    }
}

namespace Microsoft.MediaCenter
{
    public delegate void DialogClosedCallback(DialogResult result);

    public class MediaCenterEnvironment : ModelItem
    {
        /// <summary>A dialog as it was asked for.</summary>
        public class ShownDialog
        {
            public string Text;
            public string Caption;
            public object Buttons;
            public DialogResult Result;
        }

        private MediaExperience _mediaExperience;

        public MediaCenterEnvironment()
        {
            DialogAnswers = new Queue<DialogResult>();
            Dialogs = new List<ShownDialog>();
            KeyboardAnswers = new Queue<string>();
            Played = new List<object>();
        }

        /// <summary>The buttons the person presses, one a dialog; none given closes it with None.</summary>
        public Queue<DialogResult> DialogAnswers { get; private set; }
        public List<ShownDialog> Dialogs { get; private set; }
        /// <summary>The text the person types on the on-screen keyboard, one a showing.</summary>
        public Queue<string> KeyboardAnswers { get; private set; }
        public List<object> Played { get; private set; }
        public string NavigatedTo { get; private set; }
        public Color BackgroundColor { get; set; }
        public BackgroundModes BackgroundMode { get; set; }

        public MediaExperience MediaExperience
        {
            get { return _mediaExperience; }
        }

        /// <summary>
        /// The timeout and isModal arguments are ignored and the answer comes from DialogAnswers at
        /// once, so Timeout is returned only when it was queued, unlike Media Center, which closes
        /// the dialog with Timeout once that many seconds pass.
        /// </summary>
        public DialogResult Dialog(string text, string caption, DialogButtons buttons, int timeout, bool isModal)
        {
            return Answer(text, caption, buttons);
        }

        public DialogResult Dialog(string text, string caption, object[] buttonCodes, int timeout, bool isModal, string imagePath)
        {
            return Dialog(text, caption, buttonCodes, timeout, isModal, imagePath, null);
        }

        public DialogResult Dialog(string text, string caption, object[] buttonCodes, int timeout, bool isModal, string imagePath, DialogClosedCallback callback)
        {
            DialogResult result = Answer(text, caption, buttonCodes);
            if (callback != null) callback(result);
            return result;
        }

        private DialogResult Answer(string text, string caption, object buttons)
        {
            DialogResult result;
            lock (DialogAnswers)
                result = DialogAnswers.Count > 0 ? DialogAnswers.Dequeue() : DialogResult.None;
            lock (Dialogs)
                Dialogs.Add(new ShownDialog { Text = text, Caption = caption, Buttons = buttons, Result = result });
            Console.WriteLine("DIALOG: " + caption + ": " + text + " -> " + result);
            return result;
        }

        /// <summary>Records the media; a first playing starts the media experience.</summary>
        public bool PlayMedia(MediaType mediaType, object media, bool addToQueue)
        {
            lock (Played) Played.Add(media);
            Console.WriteLine("PLAY: " + mediaType + " " + media);
            if (_mediaExperience == null)
            {
                _mediaExperience = new MediaExperience();
                FirePropertyChanged("MediaExperience");
            }
            return true;
        }

        /// <summary>Sets the text to the person's answer, if one was given.</summary>
        public void ShowOnscreenKeyboard(EditableText editableText, bool passwordMode, int maxLength)
        {
            Console.WriteLine("KEYBOARD: " + editableText.Value);
            string answer = null;
            lock (KeyboardAnswers)
                if (KeyboardAnswers.Count > 0) answer = KeyboardAnswers.Dequeue();
            if (answer != null)
                editableText.Value = answer.Length > maxLength ? answer.Substring(0, maxLength) : answer;
        }

        public bool NavigateToPage(PageId pageId, object param)
        {
            NavigatedTo = pageId + " " + param;
            Console.WriteLine("NAVIGATE: " + NavigatedTo);
            return true;
        }
    }

    public class MediaExperience : ModelItem
    {
        public MediaExperience()
        {
            Transport = new MediaTransport();
        }
        public MediaTransport Transport { get; private set; }
        public bool IsFullScreen { get; private set; }
        public void GoToFullScreen()
        {
            IsFullScreen = true;
            Console.WriteLine("FULLSCREEN");
            FirePropertyChanged("IsFullScreen");
        }
    }

    public class MediaTransport : ModelItem
    {
    }

    public enum DialogButtons
    {
        Ok = 1,
        Cancel = 2,
        Yes = 4,
        No = 8,
    }

    public enum DialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Yes = 4,
        No = 8,
        Timeout = 16,
    }

    public enum MediaType
    {
        Audio,
        Video,
        Dvd,
        TV,
    }

    public enum PageId
    {
        ExtensibilityUrl,
    }

    public enum BackgroundModes
    {
        None,
        OpenTV,
    }

    public class MediaCollectionItem
    {
        public MediaCollectionItem()
        {
            FriendlyData = new Dictionary<string, object>();
        }
        public object Media { get; set; }
        public IDictionary<string, object> FriendlyData { get; private set; }
        public override string ToString() { return Media + " " + FriendlyData["Title"]; }
    }

    public class MediaCollection : List<MediaCollectionItem>
    {
        public override string ToString() { return string.Join(", ", ConvertAll(item => item.ToString()).ToArray()); }
    }
}
