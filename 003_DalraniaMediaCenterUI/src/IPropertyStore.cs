namespace Dalrania.MediaCenter.UI
{
  /// <summary>
  /// Raises a property's change notification on the object that owns a store.
  /// </summary>
  public delegate void FirePropertyChangedDelegate(string property);

  /// <summary>
  /// Holds property values by key for PropertyKey; a key with no value reads as
  /// PropertyKey.Undefined.
  /// </summary>
  public interface IPropertyStore
  {
    object this[object key] { get; set; }

    void FirePropertyChanged(string property);
  }
}
