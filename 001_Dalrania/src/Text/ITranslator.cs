/*
 * Contract for a translator bound to one language that signals when that language changes.
 */
using System;

namespace Dalrania.Text
{
	public interface ITranslator
	{
		TranslatableLanguage Language { get; }

		string Lookup(string lookupKey);
		string Translate(string text);
		string LookupOrTranslate(string text);

		event EventHandler LanguageChanged;
	}
}
