namespace Dalrania.MediaCenter.UI
{
  /// <summary>
  /// Turns a value markup binds into the value it shows.
  /// </summary>
  public interface ITransformer
  {
    object Transform(object value);
  }
}
