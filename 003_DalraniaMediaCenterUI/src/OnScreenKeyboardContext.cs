/*
 * Overlay model for an on-screen keyboard. Typed keys go into a private Buffer. Submit copies the
 * buffer into the bound Text and hides the overlay, while Cancel hides it and leaves Text as it
 * was. Changes to Text flow back into the buffer, and buffer changes raise DisplayValue. The
 * layout comes from the localization settings and is held in a static field shared by every
 * instance. Keyboard and Page changes re-raise every property derived from them.
 */
using System;
using Microsoft.MediaCenter.UI;
using Dalrania.Collections;
using Dalrania.Text;

namespace Dalrania.MediaCenter.UI
{
	public class OnScreenKeyboardContext : OverlayContext
	{
		private EditableText _text;
		private EditableText _buffer = new EditableText();
		private static PropertyKey<int> PageKey = new PropertyKey<int>("Page", 0);
		private static PropertyKey<bool> IsPasswordKey = new PropertyKey<bool>("IsPassword", false);
		private static readonly PropertyKey<int> MaximumLengthKey = new PropertyKey<int>("MaximumLength", Int32.MaxValue);
		/// <summary>
		/// Static, so choosing a keyboard in one context changes it for every context.
		/// </summary>
		private static LocalizationKeyboard _keyboard = null;

		/// <summary>
		/// Read once, when the type is first initialized, from the current experience's base
		/// language.
		/// </summary>
		public static TranslatableLanguage DefaultKeyboardLanguage = Experience.Current.Settings.Localization.BaseLanguage.Language;

		public OnScreenKeyboardContext()
		{
			// Assigning Text here also resets the buffer to the new empty text's value.
			ChildUI = new LibraryUI("Experience.OnScreenKeyboard");
			Text = new EditableText();

			_buffer.PropertyChanged += Buffer_PropertyChanged;
		}

		public bool IsPassword
		{
			get { return IsPasswordKey[this]; }
			set { IsPasswordKey[this] = value; }
		}

		public LocalizationKeyboard Keyboard
		{
			get
			{
				// The first read searches the configured keyboards for one whose language matches
				// DefaultKeyboardLanguage. It falls back to the base language's keyboard when none
				// matches or the lookup throws.
				if (_keyboard == null)
				{
					try
					{
						foreach (LocalizationKeyboard keyboard in Experience.Current.Settings.Localization.Keyboards)
						{
							if (keyboard.Language.Language == DefaultKeyboardLanguage)
							{
								_keyboard = keyboard;
								break;
							}
						}

						if (_keyboard == null)
						{
							_keyboard = Experience.Current.Settings.Localization.BaseLanguage.Keyboard;
						}
					}
					catch (Exception e)
					{
						this.Debug("Could not load default keyboard setting.", e);
						_keyboard = Experience.Current.Settings.Localization.BaseLanguage.Keyboard;
					}
				}
				return _keyboard;
			}
			set
			{
				if (_keyboard != value)
				{
					_keyboard = value;

					// The new keyboard's language is saved as a local setting before listeners are
					// notified.
					Experience.Current.Settings.SaveLocalSetting("OnScreenKeyboardLanguage", Keyboard.Language.Language.ToString());

					FirePropertyChanged("Keyboard");
					// A new layout may have fewer pages, so the page index returns to the first
					// page.
					Page = 0;
				}
			}
		}

		public ListDataSet<string> Keys
		{
			get { return Keyboard.Pages[Page].Keys; }
		}

		public int Page
		{
			get { return PageKey[this]; }
			set { PageKey[this] = value; }
		}

		public int MaximumLength
		{
			get { return MaximumLengthKey[this]; }
			set { MaximumLengthKey[this] = value; }
		}

		public LocalizationLanguage NextLanguage
		{
			get
			{
				int index = Experience.Current.Settings.Localization.Keyboards.IndexOf(Keyboard);
				this.Debug("INDEX: {0}, COUNT: {1}", index, Experience.Current.Settings.Localization.Keyboards.Count);
				// Wraps to the first keyboard after the last one: with 3 keyboards and the current
				// one at index 2, (2+1)%3 gives 0.
				return Experience.Current.Settings.Localization.Keyboards[(index + 1) % Experience.Current.Settings.Localization.Keyboards.Count].Language;
			}
		}

		public int NextPage
		{
			get { return (Page + 1) % Keyboard.Pages.Count; }
		}

		public string NextPageName
		{
			get { return Keyboard.Pages[NextPage].Name; }
		}

		public int PreviousPage
		{
			// Adding Count before subtracting keeps the result non-negative: page 0 of 3 gives
			// (0+3-1)%3 = 2, the last page.
			get { return (Page + Keyboard.Pages.Count - 1) % Keyboard.Pages.Count; }
		}

		public string PreviousPageName
		{
			get { return Keyboard.Pages[PreviousPage].Name; }
		}

		public string SpaceName
		{
			get { return Keyboard.SpaceName; }
		}

		public EditableText Buffer
		{
			get { return _buffer; }
		}

		public string DisplayValue
		{
			get
			{
				string value = Buffer.Value;
				if (IsPassword && value.Length > 0)
				{
					// Masks every character except the last, so "abc" shows as "●●c". An empty
					// buffer is returned unmasked.
					value = new string('●', value.Length-1) + value[value.Length-1];
				}
				return value;
			}
		}

		public EditableText Text
		{
			get { return _text; }
			set
			{
				// Unsubscribing from the old text first stops its later edits from overwriting the
				// buffer.
				if (_text != null)
					_text.PropertyChanged -= Text_PropertyChanged;

				_text = value;

				if (_text != null)
				{
					_text.PropertyChanged += Text_PropertyChanged;
					// Seeds the buffer with the text's current value so editing starts from it. A
					// null text clears the buffer instead.
					Buffer.Value = _text.Value;
				}
				else
				{
					Buffer.Value = "";
				}
			}
		}

		public void Backspace()
		{
			if (Buffer.Value.Length > 0)
				Buffer.Value = Buffer.Value.Substring(0, Buffer.Value.Length - 1);
		}

		public void Cancel()
		{
			Hide();
		}

		public override void Show()
		{
			if (_text == null)
				_text = new EditableText();

			// The base Show is not called here. Text goes to the experience's own text editor
			// together with the password and length settings.
			Experience.Current.EditText(Text , IsPassword, MaximumLength);
		}

		public void Submit()
		{
			// Hide runs before the OnSubmit notification. Setting Text also triggers
			// Text_PropertyChanged, which writes the same value back into the buffer.
			Text.Value = Buffer.Value;
			Hide();
			FirePropertyChanged("OnSubmit");
		}

		protected override void OnPropertyChanged(string property)
		{
			base.OnPropertyChanged(property);

			// Every property computed from Keyboard or Page is raised again so bound markup
			// refreshes together.
			switch (property)
			{
				case "Keyboard":
				case "Page":
					FirePropertyChanged("Keys");
					FirePropertyChanged("NextLanguage");
					FirePropertyChanged("NextPage");
					FirePropertyChanged("NextPageName");
					FirePropertyChanged("PreviousPage");
					FirePropertyChanged("PreviousPageName");
					break;
			}
		}

		public void Type(string text)
		{
			// Only the buffer changes; Text stays as it was until Submit.
			Buffer.Value += text;
		}

		private void Text_PropertyChanged(IPropertyObject sender, string property)
		{
			switch (property)
			{
				case "Value":
					Buffer.Value = Text.Value;
					break;
			}
		}

		private void Buffer_PropertyChanged(IPropertyObject sender, string property)
		{
			switch (property)
			{
				case "Value":
					FirePropertyChanged("DisplayValue");
					break;
			}
		}
	}
}
