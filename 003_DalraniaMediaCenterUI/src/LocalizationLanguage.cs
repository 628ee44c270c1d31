/*
 * Wraps one TranslatableLanguage with its culture data and an XML resource file named by the
 * two-letter ISO code. On first use, the file is parsed into four transform tables, plus credit,
 * description, version and keyboard; a missing file marks the language as automatic. Lookup
 * resolves resource keys from the file and otherwise translates the base language's lookup.
 * Translate passes text through exact known translations, regex rewrites before and after machine
 * translation, and the Translator service. A keyboard is also loaded separately on an idle
 * callback at construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.MediaCenter.UI;
using Dalrania.Collections;
using Dalrania.Text;

namespace Dalrania.MediaCenter.UI
{
	public class LocalizationLanguage : VirtualModelItem, IComparable
	{
		private string _credit = null;
		private bool _isAutomatic = false;
		private LocalizationKeyboard _keyboard = null;
		private TranslatableLanguage _language;
		private Version _version = new Version("1.0.0.0");
		
		/// <summary>
		/// Lookup stores entries under "#" plus the key, while Translate and LookupOrTranslate
		/// probe with the raw text. A "#key" string passed to LookupOrTranslate therefore hits the
		/// entry that Lookup cached.
		/// </summary>
		private Dictionary<string, string> Cache = new Dictionary<string, string>();
		/// <summary>
		/// Stays null until Load runs. Load creates it before reading the file, so EnsureLoaded,
		/// which calls Load only while this is null, triggers a load once per object even when
		/// reading the file fails.
		/// </summary>
		private Dictionary<Regex, string> BeforeTranslateTransforms = null;
		private Dictionary<Regex, string> AfterTranslateTransforms = null;
		private Dictionary<string, string> LookupTransforms = null;
		private Dictionary<string, string> KnownTranslationTransforms = null;
		
		internal LocalizationLanguage(TranslatableLanguage language)
		{	_language = language;
			// The keyboard loads on a low-priority idle callback, which keeps file access out of
			// the constructor. Setting Keyboard then raises the notification that Localization
			// listens for.
			Experience.Current.ExecuteOnIdle(new EmptyDelegate(LoadKeyboard), Priority.Low);
		}
		
		// *** Properties ***
		
		// *** Culture ***
		
		public string Credit
		{	get
			{	EnsureLoaded();
				return _credit;
			}
		}
		
		public CultureInfo Culture
		{	get
			{	return Translator.GetCulture(_language);
			}
		}
		
		public string DisplayName
		{	get
			{	return Culture.DisplayName;
			}
		}
		
		public string EnglishName
		{	get
			{	return Culture.EnglishName;
			}
		}
		
		public Image Flag
		{	get
			{	return Experience.Current.Library.LoadImage("file://" + Path.Combine(Experience.Current.Settings.InstallPath, string.Format(@"Resources\Localization\{0}.png", TwoLetterISOCode)));
			}
		}
		
		public string FriendlyVersion
		{	get
			{	Version version = this.Version;
				// The build number becomes a letter counted from the character before 'a'. Version
				// 2.3.1 gives "2.3a", 2.3.2 gives "2.3b", and a zero build gives "2.3".
				return string.Format("{0}.{1}{2}", version.Major, version.Minor, (version.Build != 0)?((char)('`' + version.Build)).ToString():"");
			}
		}
		
		public bool IsAutomatic
		{	get
			{	EnsureLoaded();
				return _isAutomatic;
			}
		}
		
		public LocalizationKeyboard Keyboard
		{	get
			{	return _keyboard;
			}
			set
			{	if(_keyboard == value)
					return;
				
				_keyboard = value;
				FirePropertyChanged("Keyboard");
			}
		}
		
		public TranslatableLanguage Language
		{	get
			{	return _language;
			}
		}
		
		public string Name
		{	get
			{	return Culture.Name;
			}
		}
		
		public string NativeName
		{	get
			{	return Culture.NativeName;
			}
		}
		
		public string TwoLetterISOCode
		{	get
			{	return Culture.TwoLetterISOLanguageName;
			}
		}
		
		public Version Version
		{	get
			{	EnsureLoaded();
				return _version;
			}
		}
		
		// ***
		
		protected internal void EnsureLoaded()
		{	lock(this)
			{	if(BeforeTranslateTransforms == null)
					Load();
			}
		}
		
		protected void LoadKeyboard()
		{	try
			{	string path = Path.Combine(Experience.Current.GetSettings().Localization.ResourcePath, string.Format("{0}.xml", TwoLetterISOCode));
				// Reads only Keyboard nodes from the same file that Load parses. A missing file
				// leaves Keyboard unchanged, and errors are logged rather than thrown.
				if(File.Exists(path))
				{	using(XNode @base = XNode.Load(path))
					{	foreach(Node node in @base)
						{	switch(node.Name)
							{case "Keyboard":
									Debug("-- LOADING KEYBOARD: {0}, {1} --", Language, path);
									Keyboard = new LocalizationKeyboard(this, node);
									break;
							}
						}
					}
				}
			}
			catch(Exception exception)
			{	Log.Emit(string.Format("** ERROR LOADING KEYBOARD: {0} **", Language), exception);
			}
		}
		
		/// <summary>
		/// Clears and refills the existing tables, and holds the lock so that EnsureLoaded callers
		/// wait until the full set of tables is built.
		/// </summary>
		protected void Load()
		{	lock(this)
			{	if(BeforeTranslateTransforms == null)
					BeforeTranslateTransforms = new Dictionary<Regex, string>();
				else
					BeforeTranslateTransforms.Clear();
				
				if(AfterTranslateTransforms == null)
					AfterTranslateTransforms = new Dictionary<Regex, string>();
				else
					AfterTranslateTransforms.Clear();
				
				if(LookupTransforms == null)
					LookupTransforms = new Dictionary<string, string>();
				else
					LookupTransforms.Clear();
				
				if(KnownTranslationTransforms == null)
					KnownTranslationTransforms = new Dictionary<string, string>();
				else
					KnownTranslationTransforms.Clear();
				
				string path = Path.Combine(Experience.Current.GetSettings().Localization.ResourcePath, string.Format("{0}.xml", TwoLetterISOCode));
				try
				{	if(File.Exists(path))
					{	Debug("-- LOAD LANGUAGE: {0}, {1}, {2} --", Language, GetHashCode(), path);
						using(XNode file = XNode.Load(path))
						{	_credit = string.Format("{0} by {1}", Language, file.Attributes["Credit"]);
							Description = (string)file.Attributes["Description"];
							// A file with no Automatic attribute counts as automatic, and one with
							// no Version attribute gets 1.0.0.0.
							_isAutomatic = (bool)file.GetAttribute("Automatic", true);
							_version = new Version((string)file.GetAttribute("Version", "1.0.0.0"));
							if(_isAutomatic)
							{	_credit = string.Format("{0} by Google Translation Services", Language);
								Description = "This is an automatic translation from English by Google Translation Services (http://translate.google.com).";
							}
							
							foreach(Node node in file)
							{	switch(node.Name)
								{	case "BeforeTranslate":
										BeforeTranslateTransforms[new Regex((string)node.Attributes["Pattern"], RegexOptions.Compiled)] = (string)node.Attributes["Replace"];
										break;
									
									case "AfterTranslate":
										AfterTranslateTransforms[new Regex((string)node.Attributes["Pattern"], RegexOptions.Compiled)] = (string)node.Attributes["Replace"];
										break;
									
									case "Lookup":
										// String keys overwrite, so a repeated ID keeps the last
										// node's text. The Regex keys above compare by reference,
										// so repeated patterns each stay as separate entries.
										LookupTransforms[(string)node.Attributes["ID"]] = (string)node.Attributes["Translated"];
										break;
									
									case "KnownTranslation":
										KnownTranslationTransforms[(string)node.Attributes["Text"]] = (string)node.Attributes["Translated"];
										break;
									
									case "Keyboard":
										// A Keyboard node here replaces any keyboard that
										// LoadKeyboard already set, which fires the change
										// notification again.
										Keyboard = new LocalizationKeyboard(this, node);
										break;
								}
							}
						}
					}
					else
					{	Debug("-- NO LANGUAGE FILE: {0} --", path);
						_credit = string.Format("{0} by Google Translation Services", Language);
						_isAutomatic = true;
						_version = new Version("1.0.0.0");
						Description = "This is an automatic translation from English by Google Translation Services (http://translate.google.com).";
					}
				}
				catch(Exception exception)
				{	Log.Emit("Error Loading Language", exception);
				}
			}
		}
		
		// *** Methods ***
		
		public string Lookup(string key)
		{	if(string.IsNullOrEmpty(key))
				return "[?:]";
			
			string cached;
			if(Cache.TryGetValue("#"+key, out cached))
				return cached;
			
			EnsureLoaded();
			
			// A key absent from this file is looked up in the base language, and the result is
			// machine-translated. In the base language itself, the "[?:key]" marker is returned,
			// so a key missing everywhere reaches Translate as that marker. Only hits found in
			// this file are cached.
			if(!LookupTransforms.TryGetValue(key, out cached))
			{	if(Experience.Current.GetSettings().Localization.BaseLanguage != this)
				{	return Translate(Experience.Current.GetSettings().Localization.BaseLanguage.Lookup(key));
				}
				else
					return string.Format("[?:{0}]", key);
			}
			else
			{	Cache["#"+key] = cached;
				return cached;
			}
		}
		
		public string Translate(string text)
		{	if(string.IsNullOrEmpty(text))
				return "";
			
			string cached;
			if(Cache.TryGetValue(text, out cached))
				return cached;
			
			// When this is the base language, text comes back unchanged and none of the transform
			// tables are read.
			LocalizationLanguage baseLanguage = Experience.Current.GetSettings().Localization.BaseLanguage;
			if(baseLanguage == this)
				return text;
			
			EnsureLoaded();
			// The known-translation table is checked twice: on the original text here, and again
			// after the before-translate rewrites, so an entry can match either form.
			foreach(KeyValuePair<string, string> transform in KnownTranslationTransforms)
			{	if(transform.Key == text)
				{	return transform.Value;
				}
			}
			foreach(Regex transformKey in BeforeTranslateTransforms.Keys)
			{	if(transformKey.IsMatch(text))
				{	text = transformKey.Replace(text, BeforeTranslateTransforms[transformKey]);
				}
			}
			
			// The base language's before-translate rules run after this language's own, and its
			// after-translate rules run before this language's own. Each language's rules
			// therefore sit on the outside of the machine translation.
			baseLanguage.EnsureLoaded();
			foreach(Regex transformKey in baseLanguage.BeforeTranslateTransforms.Keys)
			{	if(transformKey.IsMatch(text))
				{	text = transformKey.Replace(text, baseLanguage.BeforeTranslateTransforms[transformKey]);
				}
			}
			
			foreach(KeyValuePair<string, string> transform in KnownTranslationTransforms)
			{	if(transform.Key == text)
				{	return transform.Value;
				}
			}
			
			text = Translator.Translate(baseLanguage.Language, this.Language, text);
			
			foreach(Regex transformKey in baseLanguage.AfterTranslateTransforms.Keys)
			{	if(transformKey.IsMatch(text))
				{	text = transformKey.Replace(text, baseLanguage.AfterTranslateTransforms[transformKey]);
				}
			}
			
			foreach(Regex transformKey in AfterTranslateTransforms.Keys)
			{	if(transformKey.IsMatch(text))
				{	text = transformKey.Replace(text, AfterTranslateTransforms[transformKey]);
				}
			}
			return text;
		}
		
		public string LookupOrTranslate(string text)
		{	if(string.IsNullOrEmpty(text))
				return "";

			string cached;
			if(Cache.TryGetValue(text, out cached))
				return cached;
			
			// A leading "#" marks a resource key, so "#Title" is looked up as "Title"; anything
			// else is translated as text.
			if(text.StartsWith("#"))
			{	return Lookup(text.Substring(1));
			}
			else
			{	return Translate(text);
			}
		}
		
		/// <summary>
		/// Orders by English culture name, which is how Localization sorts its list; any other
		/// object compares as equal.
		/// </summary>
		int IComparable.CompareTo(object obj)
		{	if(obj is LocalizationLanguage)
			{	return EnglishName.CompareTo((obj as LocalizationLanguage).EnglishName);
			}
			else
				return 0;
		}
	}
}
