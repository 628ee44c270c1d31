/*
 * Converts any value to display text for ITransformer, optionally changing its case through the
 * current experience's localization settings. The case flags are stored per instance through
 * static PropertyKeys. Transform applies at most one flag, in priority ToTitle, then ToLower, then
 * ToUpper, then ToFirstCapital. When Enabled is false, the interface method skips all case
 * handling and returns the value's ToString, or an empty string for null.
 */
namespace Dalrania.MediaCenter.UI
{
  using Microsoft.MediaCenter.UI;
  using System;

  /// <remarks>
  /// Created on Thursday, March 8, 2007 
  /// </remarks>
  public class TextTransformerBase : VirtualModelItem, ITransformer
  {
    #region Declarations
    private static readonly PropertyKey<bool> EnabledKey = new PropertyKey<bool>("Enabled", true);
    private static readonly PropertyKey<bool> ToFirstCapitalKey = new PropertyKey<bool>("ToFirstCapital", false);
    private static readonly PropertyKey<bool> ToLowerKey = new PropertyKey<bool>("ToLower", false);
    private static readonly PropertyKey<bool> ToTitleKey = new PropertyKey<bool>("ToTitle", false);
    private static readonly PropertyKey<bool> ToUpperKey = new PropertyKey<bool>("ToUpper", false);
    #endregion

    public bool Enabled
    {
      get
      {
        return EnabledKey[this];
      }
      set
      {
        EnabledKey[this] = value;
      }
    }

    public bool ToFirstCapital
    {
      get
      {
        return ToFirstCapitalKey[this];
      }
      set
      {
        ToFirstCapitalKey[this] = value;
      }
    }

    public bool ToLower
    {
      get
      {
        return ToLowerKey[this];
      }
      set
      {
        ToLowerKey[this] = value;
      }
    }

    public bool ToTitle
    {
      get
      {
        return ToTitleKey[this];
      }
      set
      {
        ToTitleKey[this] = value;
      }
    }

    public bool ToUpper
    {
      get
      {
        return ToUpperKey[this];
      }
      set
      {
        ToUpperKey[this] = value;
      }
    }

    #region Methods
    protected virtual string Transform(object value)
    {
      if (value == null)
        return string.Empty;

      string text = value.ToString();
      // Null and empty text both give an empty string, which also keeps the Substring calls below
      // from running on an empty string.
      if (string.IsNullOrEmpty(text))
        return string.Empty;

      // The flags take effect one at a time. E.g. with both ToTitle and ToUpper set, only title
      // case is applied.
      if (ToTitle)
      {
        text = Experience.Current.GetSettings().Localization.ToTitleCase(text);
      }
      else if (ToLower)
      {
        text = Experience.Current.GetSettings().Localization.ToLower(text);
      }
      else if (ToUpper)
      {
        text = Experience.Current.GetSettings().Localization.ToUpper(text);
      }
      else if (ToFirstCapital)
      {
        // Only the first character is upper-cased and the rest is kept, so "hello world" becomes
        // "Hello world".
        text = Experience.Current.GetSettings().Localization.ToUpper(text.Substring(0, 1)) + text.Substring(1);
      }

      return text;
    }
    #endregion

    #region ITransformer Members
    object ITransformer.Transform(object value)
    {
      // Disabled means no case change, but the output is still a string, never null.
      if (!Enabled)
        return value == null ? string.Empty : value.ToString();

      return Transform(value);
    }
    #endregion
  }
}
