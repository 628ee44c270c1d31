namespace Dalrania.MediaCenter.UI
{
  using System;
  using Microsoft.MediaCenter.UI;

  public enum UIState
  {
    None,
    Active,
    DeepFocus,
    Focus,
    Disabled,
    Dormant
  }

  /// <summary>
  /// Holds the state markup sets for a control and tells listeners when it changes.
  /// </summary>
  public class UIStateManager : VirtualModelItem
  {
    private UIState _state = UIState.None;

    public event EventHandler StateChanged;

    public UIState State
    {
      get { return _state; }
      set
      {
        if (_state == value) return;
        _state = value;
        FirePropertyChanged("State");
        if (StateChanged != null) StateChanged(this, EventArgs.Empty);
      }
    }
  }

  /// <summary>
  /// A control's state as markup hands it to a ControlContext.
  /// </summary>
  public interface IControlState
  {
    event PropertyChangedEventHandler HACK_PropertyChanged;
    bool Active { get; }
    bool DeepFocus { get; }
    bool Disabled { get; }
    bool Dormant { get; }
    bool Enabled { get; }
    bool Focus { get; }
    UIState State { get; }
  }
}
