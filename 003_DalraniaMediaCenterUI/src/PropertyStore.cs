namespace Dalrania.MediaCenter.UI
{
  using System.Collections.Generic;

  /// <summary>
  /// A stand-alone IPropertyStore for classes that cannot derive from VirtualModelItem: values are
  /// kept by key, and changes are raised through the owner's delegate.
  /// </summary>
  public class PropertyStore : IPropertyStore
  {
    private readonly FirePropertyChangedDelegate _firePropertyChanged;
    private readonly Dictionary<object, object> _values = new Dictionary<object, object>();

    public PropertyStore(FirePropertyChangedDelegate firePropertyChanged)
    {
      _firePropertyChanged = firePropertyChanged;
    }

    /// <summary>
    /// Writing Undefined removes the key, as in VirtualModelItem.
    /// </summary>
    public object this[object key]
    {
      get
      {
        object value;
        return _values.TryGetValue(key, out value) ? value : VirtualModelItem.Undefined;
      }
      set
      {
        if (Equals(value, VirtualModelItem.Undefined))
          _values.Remove(key);
        else
          _values[key] = value;
      }
    }

    public void FirePropertyChanged(string property)
    {
      if (_firePropertyChanged != null) _firePropertyChanged(property);
    }
  }
}
