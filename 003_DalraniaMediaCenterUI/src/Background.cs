/*
 * Holds the background settings of an experience (an animate flag, a title, a logo URL and a
 * maximum logo size), each read and written per instance through a static PropertyKey. Logo is not
 * stored; it is loaded from the current experience's library using LogoUrl on every read. A
 * LogoUrl change also raises a Logo change, so anything bound to Logo reads it again.
 */
namespace Dalrania.MediaCenter.UI
{
  using Microsoft.MediaCenter.UI;
  using System;

  /// <summary>
  /// This defines a background class to use with <see cref="Dalrania.MediaCenter.UI.Experience"/>.
  /// </summary>
  /// <example><![CDATA[    <Experience Name="ExperienceElements" File="ExperienceElements.ehx">
  ///   <Experience.Background  Type="Dalrania.MediaCenter.UI.Background,Dalrania.MediaCenter.UI, Version=1.4.0">
  ///   </Experience.Background>
  ///  </Experience>]]></example>
  /// <remarks>
  /// Created on Tuesday, March 6, 2007 
  /// </remarks>
  public class Background : VirtualModelItem
  {
    #region Declarations
    private readonly Experience _experience;

    /// <summary>
    /// The static keys are shared by all instances; each instance's values are reached by indexing
    /// a key with this.
    /// </summary>
    private static readonly PropertyKey<bool> AnimateKey = new PropertyKey<bool>("Animate", false);

    private static readonly PropertyKey<Size> LogoMaximumSizeKey = new PropertyKey<Size>("LogoMaximumSize", Size.Zero);

    private static readonly PropertyKey<string> LogoUrlKey = new PropertyKey<string>("LogoUrl", null);

    private static readonly PropertyKey<string> TitleKey = new PropertyKey<string>("Title", "");
    #endregion

    public Background(Experience experience)
    {
      _experience = experience;
    }

    public bool Animate
    {
      get
      {
        return AnimateKey[this];
      }
      set
      {
        AnimateKey[this] = value;
      }
    }

    public Experience Experience
    {
      get
      {
        return _experience;
      }
    }

    public Image Logo
    {
      get
      {
        // Loads again on each read; the image is not cached here, and LogoUrl is passed to
        // LoadImage as it stands.
        return Experience.Current.Library.LoadImage(LogoUrl);
      }
    }

    public string LogoUrl
    {
      get
      {
        return LogoUrlKey[this];
      }
      set
      {
        LogoUrlKey[this] = value;
      }
    }

    public Size LogoMaximumSize
    {
      get
      {
        return LogoMaximumSizeKey[this];
      }
      set
      {
        LogoMaximumSizeKey[this] = value;
      }
    }

    public string Title
    {
      get
      {
        return TitleKey[this];
      }
      set
      {
        TitleKey[this] = value;
      }
    }

    #region Overrides
    protected override void OnPropertyChanged(string property)
    {
      base.OnPropertyChanged(property);
      // Logo is the only property derived from another, so only LogoUrl needs to raise a second
      // change; other names just go to the base.
      switch (property)
      {
        case "LogoUrl":
          FirePropertyChanged("Logo");
          break;
      }
    }
    #endregion
  }
}
