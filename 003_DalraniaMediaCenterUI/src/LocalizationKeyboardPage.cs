namespace Dalrania.MediaCenter.UI
{
 /// <summary>
  /// A page definition for a on screen keyboard.
  /// </summary>
  /// <remarks>
  /// Created on Tuesday, March 6, 2007 
  /// </remarks>
  public class LocalizationKeyboardPage
  {
    /// <summary>
    /// The name is fixed at construction. Keys starts empty, and callers fill it through the Keys
    /// property, which returns the same list for the page's lifetime.
    /// </summary>
    public LocalizationKeyboardPage(string name)
    {
      _name = name;
      _keys = new ListDataSet<string>();
    }
    #region Properties
    private ListDataSet<string> _keys;
    private string _name;
    #endregion

    /// <summary>
    /// Gets the name of the page.
    /// </summary>
    public string Name
    {
      get
      {
        return _name;
      }
    }

    /// <summary>
    /// Gets the keys on the keyboard as a ListDataSet
    /// </summary>
    public ListDataSet<string> Keys
    {
      get
      {
        return _keys;
      }
    }

  }
}
