/*
 * Keeps one LocalizationLanguage for each TranslatableLanguage value and tracks the base and
 * current language. Lookups, translations and culture-aware case changes are answered by
 * delegating to the current language. It listens to every language's property changes so that
 * keyboards loaded later are gathered into one ordered list. It raises LanguageChanged whenever
 * the current language changes.
 */
using System;
using Microsoft.MediaCenter.UI;
using Dalrania.Text;
using System.Runtime.CompilerServices;

namespace Dalrania.MediaCenter.UI
{
	public class Localization : VirtualModelItem, ITranslator
	{	public event EventHandler LanguageChanged;
		
		public readonly string ResourcePath;
		
		private LocalizationLanguage _baseLanguage;
		private LocalizationLanguage _language;
		/// <summary>
		/// The list is ordered by LocalizationKeyboard.LanguageComparer, so keyboards are placed in
		/// comparer order rather than in the order they arrive.
		/// </summary>
		private readonly ListDataSet<LocalizationKeyboard> _keyboards = new ListDataSet<LocalizationKeyboard>();
		private readonly ListDataSet<LocalizationLanguage> _languages = new ListDataSet<LocalizationLanguage>();
		
		public Localization(string resourcePath)
			: this(resourcePath, TranslatableLanguage.English)
		{
		}
		
		public Localization(string resourcePath, TranslatableLanguage baseLanguage)
		{	_keyboards.OrderBy = LocalizationKeyboard.LanguageComparer;
			
			ResourcePath = resourcePath;
			
			foreach(TranslatableLanguage language in Enum.GetValues(typeof(TranslatableLanguage)))
			{	LocalizationLanguage localizationLanguage = new LocalizationLanguage(language);
				// If baseLanguage matches no enum value, _baseLanguage stays null, and so does the
				// starting Language.
				if(language == baseLanguage)
					_baseLanguage = localizationLanguage;
				_languages.Add(localizationLanguage);
				localizationLanguage.PropertyChanged += new PropertyChangedEventHandler(LocalizationLanguage_PropertyChanged);
			}
			// Sorting uses LocalizationLanguage's IComparable implementation, which orders by
			// English culture name.
			_languages.Sort();
			_language = _baseLanguage;
		}
		
		public LocalizationLanguage BaseLanguage
		{	get
			{	return _baseLanguage;
			}
		}
		
		public ListDataSet<LocalizationKeyboard> Keyboards
		{	get
			{	return _keyboards;
			}
		}
		
		public LocalizationLanguage Language
		{	get
			{	return _language;
			}
			set
			{	if(_language == value)
					return;
				_language = value;
				FirePropertyChanged("Language");
			}
		}
		
		/// <summary>
		/// This explicit ITranslator member returns the current language's enum value rather than
		/// the wrapper object.
		/// </summary>
		TranslatableLanguage ITranslator.Language
		{	get
			{	return Language.Language;
			}
		}
		
		public ListDataSet<LocalizationLanguage> Languages
		{	get
			{	return _languages;
			}
		}
		
		public string Lookup(string key)
		{	return Language.Lookup(key);
		}
		
		/// <summary>
		/// Scans the sorted list and returns the first wrapper holding the given enum value, or
		/// null if none matches.
		/// </summary>
		public LocalizationLanguage LookupLanguage(TranslatableLanguage language)
		{	foreach(LocalizationLanguage candidate in Languages)
			{	if(candidate.Language == language)
					return candidate;
			}
			return null;
		}
		
		public string ToLower(string text)
		{	return Language.Culture.TextInfo.ToLower(text);
		}
		
		public string ToTitleCase(string text)
		{	return Language.Culture.TextInfo.ToTitleCase(text);
		}
		
		public string ToUpper(string text)
		{	return Language.Culture.TextInfo.ToUpper(text);
		}
		
		public string Translate(string text)
		{	return Language.Translate(text);
		}
		
		public string LookupOrTranslate(string text)
		{	return Language.LookupOrTranslate(text);
		}
		
		/// <summary>
		/// Only a "Language" change raises LanguageChanged; other notifications reach the base
		/// class only.
		/// </summary>
		protected override void OnPropertyChanged(string property)
		{	base.OnPropertyChanged(property);
			
			if(property == "Language")
			{	if(LanguageChanged != null)
				{	LanguageChanged(this, EventArgs.Empty);
				}
				Debug("-- CHANGED LANGUAGE: {0} --", Language.Language);
			}
		}
		
		private void LocalizationLanguage_PropertyChanged(IPropertyObject sender, string property)
		{	switch(property)
			{	case "Keyboard":
					LocalizationKeyboard keyboard = (sender as LocalizationLanguage).Keyboard;
					// The index only advances when nothing is removed, so consecutive matches are
					// not skipped. The language's old keyboard goes, also when the new one is null.
					for(int i = 0; i < Keyboards.Count; )
					{	if(Keyboards[i].Language == sender)
						{	Keyboards.RemoveAt(i);
						}
						else
						{	i++;
						}
					}
					// A null keyboard leaves the language with no entry in the list.
					if(keyboard != null)
					{	Debug("Adding keyboard: {0}", keyboard.Language.DisplayName);
						_keyboards.Add(keyboard);
					}
					break;
			}
		}
	}
}
