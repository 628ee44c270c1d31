namespace Dalrania.MediaCenter.UI
{
  /// <summary>
  /// A UI of the experience's library, named as the library names it.
  /// </summary>
  public class LibraryUI
  {
    public LibraryUI(string name)
    {
      Name = name;
    }

    public string Name { get; private set; }

    /// <summary>
    /// The markup address of the UI: a bare name resolves inside the library.
    /// </summary>
    public string Source
    {
      get { return Experience.Current.Library.ReferenceUI(Name); }
    }
  }
}
