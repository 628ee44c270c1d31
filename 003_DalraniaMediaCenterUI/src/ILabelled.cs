namespace Dalrania.MediaCenter.UI
{
  /// <summary>
  /// An item with a label of its own, which LabelTransformer shows.
  /// </summary>
  public interface ILabelled
  {
    string Label { get; }
  }
}
