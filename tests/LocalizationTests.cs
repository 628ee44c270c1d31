/*
 * Covers localization end to end: lookups from language files, text translation and its on-disk
 * cache, and the on-screen keyboard. The German file is written into the Resources/Localization
 * folder. LoadLanguage switches languages by rewriting Settings.xml and reloading, the way a start
 * does, and the language test switches back to English in a finally block so the shared experience
 * stays in English for the other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dalrania.MediaCenter.UI;
using Dalrania.Text;
using MacroTube.Model;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Xunit;

namespace Dalrania.Tests
{
    [Collection("Experience")]
    public class LocalizationTests
    {
        /// <summary>
        /// A language file with one lookup, one pattern applied before translation and one after,
        /// one known translation, and a keyboard with one page of three keys.
        /// </summary>
        private const string German = @"<Language Credit='Tests' Description='Deutsch' Automatic='false' Version='1.0.2.0'>
  <Lookup ID='StartMenu_Caption' Translated='MacroTube auf Deutsch' />
  <BeforeTranslate Pattern='^Newest' Replace='The newest' />
  <AfterTranslate Pattern='die neueste' Replace='Die Neuesten' />
  <KnownTranslation Text='Yes' Translated='Ja' />
  <Keyboard Columns='3' Rows='1' SpaceName='Leer'><Page Name='abc'><Row Keys='äöü' /></Page></Keyboard>
</Language>";

        private static Localization Localization
        {
            get { return UIHost.Experience.Settings.Localization; }
        }

        /// <summary>Writes the language into Settings.xml and loads the settings, as a start does.</summary>
        private static void LoadLanguage(string language)
        {
            string file = Path.Combine(UIHost.SharedData, "Settings.xml");
            // Any existing Language attribute is stripped first, so the file ends up with exactly
            // one. The Replace assumes the file contains "<Settings".
            string settings = System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(file), " Language=\"[^\"]*\"", "");
            File.WriteAllText(file, settings.Replace("<Settings", "<Settings Language=\"" + language + "\""));
            UIHost.Run(() => UIHost.Experience.Settings.Load());
            // Loading continues after Load returns, so this waits for the busy state to end before
            // anything is read.
            UIHost.WaitFor(() => !UIHost.IsBusy);
        }

        [Fact]
        public void LookupsComeFromTheLanguageFilesAndFollowTheSettingsLanguage()
        {
            File.WriteAllText(Path.Combine(UIHost.Folder, "Resources", "Localization", "de.xml"), German);
            // A leading "#" marks a lookup key; while English is the language, the key gives the
            // English text.
            Assert.Equal("MacroTube", UIHost.Run(() => Localization.LookupOrTranslate("#StartMenu_Caption")));
            // A missing key comes back as a "[?:key]" marker, not as an exception.
            Assert.Equal("[?:No_Such_Key]", UIHost.Run(() => Localization.Lookup("No_Such_Key")));
            int changes = 0;
            EventHandler changed = (sender, e) => changes++;
            ((ITranslator)Localization).LanguageChanged += changed;
            Translation followed = UIHost.Run(() => new Translation { Text = "#StartMenu_Caption" });
            Translation disposed = UIHost.Run(() => new Translation { Text = "#StartMenu_Caption" });
            // This Translation is disposed before the switch. The asserts after the switch show
            // that it stops following language changes.
            UIHost.Run(() => disposed.Dispose());
            try
            {
                LoadLanguage("German");
                Assert.Equal("MacroTube auf Deutsch", followed.Translated);
                Assert.Equal("MacroTube", disposed.Translated);
                Assert.Equal(TranslatableLanguage.German, UIHost.Run(() => Localization.Language.Language));
                // One language switch raises LanguageChanged exactly once.
                Assert.Equal(1, changes);
                Assert.Equal("MacroTube auf Deutsch", UIHost.Run(() => Localization.Lookup("StartMenu_Caption")));
                Assert.Equal("Ja", UIHost.Run(() => Localization.Translate("Yes")));
                // Trace: BeforeTranslate turns "Newest videos" into "The newest videos", and
                // AfterTranslate replaces "die neueste" in the translated text with "Die
                // Neuesten".
                Assert.Equal("Die Neuesten videos", UIHost.Run(() => Localization.Translate("Newest videos")));
                Assert.Equal("Tests", UIHost.Run(() => Localization.Language.Credit).Split(' ').Last());
                Assert.Equal("1.0b", UIHost.Run(() => Localization.Language.FriendlyVersion));
                // A key the German file does not list still comes out as "Ja", the file's
                // KnownTranslation for "Yes".
                Assert.Equal("Ja", UIHost.Run(() => Localization.Lookup("General_Yes")));
            }
            finally
            {
                ((ITranslator)Localization).LanguageChanged -= changed;
                LoadLanguage("English");
            }
        }

        [Fact]
        public void TranslationKeepsPlaceholdersAndIsCachedAcrossStarts()
        {
            // The empty Run makes sure the host is running before Translator is called directly.
            UIHost.Run(() => { });
            string cache = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Dalrania", "Cache", "Translation", "en2fr.cache");
            if (File.Exists(cache)) File.Delete(cache);
            // The random suffix makes the text new to both the cache and the web service on each
            // run.
            string text = "Hello {0}, the videos of the world " + Guid.NewGuid().ToString("N").Substring(0, 6);
            string translated = Translator.Translate(TranslatableLanguage.English, TranslatableLanguage.French, text);
            // The "{0}" placeholder passes through translation untouched.
            Assert.Equal("bonjour {0}, le vidéos de le monde " + text.Split(' ').Last(), translated);
            Translator.CommitCache();
            Assert.Contains("Translated=\"bonjour {0}", File.ReadAllText(cache));

            Type translator = typeof(Translator);
            ((System.Collections.IDictionary)translator.GetField("_cache", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            Sandbox.StopWeb();
            try
            {
                Assert.Equal(translated, Translator.Translate(TranslatableLanguage.English, TranslatableLanguage.French, text));
                // With the web down, text that is not cached comes back unchanged.
                Assert.Equal("Hello offline", Translator.Translate(TranslatableLanguage.English, TranslatableLanguage.French, "Hello offline"));
            }
            finally
            {
                Sandbox.StartWeb();
            }
            // The offline failure was not cached, so once the web is back the text is translated.
            Assert.Equal("bonjour offline", Translator.Translate(TranslatableLanguage.English, TranslatableLanguage.French, "Hello offline"));

            // An error reply holds no translation: the text stays as it is, and is asked for again.
            File.Delete(Path.Combine(Path.GetDirectoryName(cache), "en2ja.cache"));
            int asked = System.Text.RegularExpressions.Regex.Matches(Sandbox.WebLog, "langpair=en\\|ja").Count;
            Assert.Equal("Hello error", Translator.Translate(TranslatableLanguage.English, TranslatableLanguage.Japanese, "Hello error"));
            Assert.Equal("Hello error", Translator.Translate(TranslatableLanguage.English, TranslatableLanguage.Japanese, "Hello error"));
            // Each of the two calls sent its own request, which shows that the error reply was
            // never cached.
            UIHost.WaitFor(() => System.Text.RegularExpressions.Regex.Matches(Sandbox.WebLog, "langpair=en\\|ja").Count == asked + 2);
        }

        [Fact]
        public void OnScreenKeyboardTypesPagesMasksSwitchesAndSubmits()
        {
            File.WriteAllText(Path.Combine(UIHost.Folder, "Resources", "Localization", "de.xml"), German);
            OnScreenKeyboardContext keyboard = UIHost.Run(() => new OnScreenKeyboardContext());
            UIHost.Run(() =>
            {
                Assert.Equal(TranslatableLanguage.English, keyboard.Keyboard.Language.Language);
                Assert.Equal("a", keyboard.Keys[0]);
                // With two pages, the next and previous page are both the other one.
                Assert.Equal("ABC", keyboard.NextPageName);
                Assert.Equal("ABC", keyboard.PreviousPageName);
                keyboard.Page = keyboard.NextPage;
                Assert.Equal("A", keyboard.Keys[0]);
                keyboard.Type("a");
                new OnScreenKeyboardTypeCommand { Context = keyboard, Text = "bc" }.Invoke();
                keyboard.Backspace();
                // Trace: "a" typed, then "bc", then Backspace removes the last character, giving
                // "ab".
                Assert.Equal("ab", keyboard.Buffer.Value);
                keyboard.IsPassword = true;
                // In password mode every character but the last is masked.
                Assert.Equal("●b", keyboard.DisplayValue);
            });
            bool submitted = false;
            // The handler is attached outside Run and only flags whether "OnSubmit" was raised.
            keyboard.PropertyChanged += (sender, property) => submitted |= property == "OnSubmit";
            UIHost.Run(() => keyboard.Submit());
            Assert.True(submitted);
            // Submit copies Buffer into Text.
            Assert.Equal("ab", keyboard.Text.Value);

            LocalizationKeyboard german = null;
            // Reading the German language's Version causes its keyboard to appear, so Keyboards is
            // then polled until the German keyboard is listed.
            UIHost.Run(() => Localization.LookupLanguage(TranslatableLanguage.German).Version);
            UIHost.WaitFor(() => (german = Localization.Keyboards.Cast<LocalizationKeyboard>().FirstOrDefault(k => k.Language.Language == TranslatableLanguage.German)) != null);
            UIHost.Run(() => keyboard.Keyboard = german);
            Assert.Equal("ä", UIHost.Run(() => keyboard.Keys[0]));
            Assert.Equal("Leer", keyboard.SpaceName);
            // Choosing a keyboard stores its language in the local setting
            // "OnScreenKeyboardLanguage".
            Assert.Equal("German", (string)UIHost.Experience.Settings.LoadLocalSetting("OnScreenKeyboardLanguage", "none"));

            AddInHost.Current.MediaCenterEnvironment.KeyboardAnswers.Enqueue("typed on the remote");
            // Show takes the answer queued on the environment's keyboard and puts it into both
            // Text and Buffer.
            UIHost.Run(() => keyboard.Show());
            Assert.Equal("typed on the remote", keyboard.Text.Value);
            Assert.Equal("typed on the remote", keyboard.Buffer.Value);
        }
    }
}
