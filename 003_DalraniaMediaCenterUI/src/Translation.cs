namespace Dalrania.MediaCenter.UI
{
  using Microsoft.MediaCenter.UI;

  /// <summary>
  /// This class will translate and transform a text, if property "Enabled" is true.
  /// </summary>
  /// <example><![CDATA[<blendscript:VirtualModelProxy File="..." Type="Dalrania.MediaCenter.UI.Translation" Text="My English Text" />]]></example>
  /// <remarks>
  /// Created on Tuesday, March 6, 2007 
  /// </remarks>
  public class Translation : TranslationTransformer
  {
    readonly static PropertyKey<string> TextKey = new PropertyKey<string>("Text");
    readonly static PropertyKey<string> TranslatedKey = new PropertyKey<string>("Translated");

    /// <summary>
    /// Listens to the localization settings so that Translated follows language changes, until
    /// disposed.
    /// </summary>
    public Translation()
    {
      Experience.Current.GetSettings().Localization.PropertyChanged += Localization_PropertyChanged;
    }

    protected override void Dispose(bool disposing)
    {
      Experience.Current.GetSettings().Localization.PropertyChanged -= Localization_PropertyChanged;
      base.Dispose(disposing);
    }

    public string Text
    {
      get
      {
        return TextKey[this];
      }
      set
      {
        TextKey[this] = value;
      }
    }

    public string Translated
    {
      get
      {
        return TranslatedKey[this];
      }
      // Translated can be written only inside this assembly. It is recomputed from Text.
      internal set
      {
        TranslatedKey[this] = value;
      }
    }

    #region Overrides
    /// <remarks>
    /// Created on Tuesday, March 6, 2007 
    /// </remarks>
    protected override void OnPropertyChanged(string property)
    {
      base.OnPropertyChanged(property);

      // base.OnPropertyChanged runs first. Setting Translated raises "Translated", which is not in
      // this list, so the recompute does not loop. Only these properties trigger a recompute.
      switch (property)
      {
        case "Enabled":
        case "Text":
        case "ToFirstCapital":
        case "ToLower":
        case "ToTitle":
        case "ToUpper":
          Translated = Translate(Text);
          break;
      }
    }
    #endregion


    private void Localization_PropertyChanged(IPropertyObject sender, string property)
    {
      if (property == "Language")
        Translated = Translate(Text);
    }
  }
}
