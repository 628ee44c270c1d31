/*
 * Keeps one value of T for each UI state (active, focus, disabled, dormant) and exposes Current,
 * the value for the state of an attached UIStateManager. Each state getter returns its own value
 * unless it equals Empty, otherwise the Prototype's value for the same state, otherwise Empty, so
 * a chain of prototypes can supply defaults. Setters, a new Prototype, a new StateManager and the
 * manager's StateChanged event all raise a "Current" change whenever the visible value may differ.
 * Assigning StateManager subscribes to it and unsubscribes from any previous manager.
 */
namespace Dalrania.MediaCenter.UI
{
  using Microsoft.MediaCenter.UI;
  using System;

  /// <summary>
  /// This container gives a variable-length set of properties which 
  /// coorospond to the states provided by the UIStateManager.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  /// <remarks>
  /// Created on Thursday, March 8, 2007 
  /// </remarks>
  public class StateManagerSet<T> : VirtualModelItem
  {
    #region Properties
    T _active;
    StateManagerSet<T> _prototype;
    T _disabled;
    T _dormant;
    T _focus;
    UIStateManager _stateManager;
    #endregion

    /// <summary>
    /// Fields start as default(T), so when Empty is default(T) these assignments hit the equality
    /// check and return without firing anything.
    /// </summary>
    public StateManagerSet()
      : base(null, "")
    {
      Active = Empty;
      Disabled = Empty;
      Dormant = Empty;
      Focus = Empty;
    }

    /// <remarks>
    /// Created on Thursday, March 8, 2007 
    /// </remarks>
    public T Active
    {
      get
      {
        // Empty means unset. E.g. with T = Image and Empty = null, a null _active falls through to
        // Prototype.Active, or to null if there is no prototype.
        if (!Equals(_active, Empty))
          return _active;

        if (Prototype == null)
          return Empty;

        return Prototype.Active;
      }
      set
      {
        // Writing the value already held returns early, so no change events fire.
        if (Equals(_active, value))
          return;

        _active = value;
        FirePropertyChanged("Active");
        // Current changes only when this slot is the one being shown.
        if (StateManager != null && StateManager.State == UIState.Active)
          FirePropertyChanged("Current");
      }
    }

    /// <remarks>
    /// Created on Thursday, March 8, 2007 
    /// </remarks>
    public StateManagerSet<T> Prototype
    {
      get
      {
        return _prototype;
      }
      set
      {
        if (_prototype == value)
          return;

        _prototype = value;
        FirePropertyChanged("Prototype");
        // A new prototype can change any inherited slot, so Current is raised whatever the state.
        FirePropertyChanged("Current");
      }
    }

    public T Disabled
    {
      get
      {
        if (!Equals(_disabled, Empty))
          return _disabled;

        if (Prototype == null)
          return Empty;

        return Prototype.Disabled;
      }
      set
      {
        if (Equals(_disabled, value))
          return;

        _disabled = value;
        FirePropertyChanged("Disabled");
        if (StateManager != null && StateManager.State == UIState.Disabled)
          FirePropertyChanged("Current");
      }
    }

    public T Dormant
    {
      get
      {
        if (!Equals(_dormant, Empty))
          return _dormant;

        if (Prototype == null)
          return Empty;

        return Prototype.Dormant;
      }
      set
      {
        if (Equals(_dormant, value))
          return;

        _dormant = value;
        FirePropertyChanged("Dormant");
        if (StateManager != null && StateManager.State == UIState.Dormant)
          FirePropertyChanged("Current");
      }
    }

    public T Focus
    {
      get
      {
        if (!Equals(_focus, Empty))
          return _focus;

        if (Prototype == null)
          return Empty;

        return Prototype.Focus;
      }
      set
      {
        if (Equals(_focus, value))
          return;

        _focus = value;
        FirePropertyChanged("Focus");
        // DeepFocus shares the Focus value, matching the Current getter.
        if (StateManager != null && (StateManager.State == UIState.Focus || StateManager.State == UIState.DeepFocus))
          FirePropertyChanged("Current");
      }
    }

    /// <summary>
    /// Marks an unset slot; an override changes which value counts as unset in every getter and
    /// setter.
    /// </summary>
    protected virtual T Empty
    {
      get
      {
        return default(T);
      }
    }

    public T Current
    {
      get
      {

        if (StateManager != null)
        {
          switch (StateManager.State)
          {
            case UIState.Active:
              return Active;
            case UIState.DeepFocus:
            case UIState.Focus:
              return Focus;
            case UIState.Disabled:
              return Disabled;
            case UIState.Dormant:
              return Dormant;
          }

        }
        // With no state manager, or a state not handled above, Current falls back to Active.
        return Active;
      }
    }

    public UIStateManager StateManager
    {
      get
      {
        return _stateManager;
      }
      set
      {
        if (_stateManager == value)
          return;

        // Unsubscribing first stops the old manager from raising Current on this item.
        if (_stateManager != null)
        {
          _stateManager.StateChanged -= State_StateChanged;
        }

        _stateManager = value;

        if (_stateManager != null)
        {
          _stateManager.StateChanged += State_StateChanged;
        }

        FirePropertyChanged("StateManager");
        FirePropertyChanged("Current");
      }
    }

    private void State_StateChanged(object sender, EventArgs e)
    {
      FirePropertyChanged("Current");
    }
  }
}
