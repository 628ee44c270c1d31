namespace Dalrania.MediaCenter.UI
{
  using Microsoft.MediaCenter.UI;

  /// <summary>This container gives a set of Image-properties, which can be set
  /// depending on the UIStateManager-state.
  /// They can be set in a subclass of this class. This enables you to write scripts,
  /// which will check the registry etc. before it sets the properties.</summary>
  /// <remarks>
  /// Created on Tuesday, March 6, 2007 
  /// </remarks>
  public class StateManagerImageSet : StateManagerSet<Image>
  {

  }
}
