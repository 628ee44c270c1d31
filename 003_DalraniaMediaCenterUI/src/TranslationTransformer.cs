namespace Dalrania.MediaCenter.UI
{
  /// <summary>
  /// This class will translate and transform a text, if property "Enabled" is true.
  /// </summary>
  /// <remarks>
  /// Created on Tuesday, March 6, 2007 
  /// </remarks>
  public class TranslationTransformer : TextTransformerBase
  {
    /// <remarks>
    /// Created on Tuesday, March 6, 2007 
    /// </remarks>
    protected virtual string Translate(string source)
    {
      // When disabled, the source comes back untouched and untranslated, and null stays null.
      if (!Enabled ||
          string.IsNullOrEmpty(source))
        return source;

      // Unless the text starts with "#", it is lower-cased before lookup whenever a casing flag is
      // set. The flag's casing is then applied to the translated result.
      if (!source.StartsWith("#") &&
        (ToFirstCapital || ToTitle || ToUpper || ToLower))
        source = source.ToLower();

      string text = Experience.Current.GetSettings().Localization.LookupOrTranslate(source);

      return base.Transform(text);
    }
  }
}
