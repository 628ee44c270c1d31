/*
 * Exposes an attached control-state object's flags and state to markup, and reports false or
 * UIState.None until one is attached. Setting ControlState moves the change subscription from the
 * old object to the new one. Each change the attached object reports is raised again on this
 * context under the same property name, so bindings on the context refresh.
 */
namespace Dalrania.MediaCenter.UI {
	using Microsoft.MediaCenter.UI;
	using Dalrania.MediaCenter;

	public class ControlContext : VirtualModelItem {

		private IControlState _controlState = null;

		[MarkupVisible]
		internal ControlContext() { }

		internal IControlState ControlState {
			[MarkupVisible]
			set {
				// Assigning the same object again returns early, so the handler is never
				// subscribed twice.
				if (_controlState == value) return;
				if (_controlState != null) {
					// Unsubscribing the previous object stops its later changes from firing on
					// this context.
					_controlState.HACK_PropertyChanged -= new PropertyChangedEventHandler(ControlState_PropertyChanged);
				}
				_controlState = value;
				if (_controlState != null) {
					_controlState.HACK_PropertyChanged += new PropertyChangedEventHandler(ControlState_PropertyChanged);
				}
				Debug(this, string.Format("Set ControlState: {0}", _controlState));
			}
		}

		public Experience Experience {
			get {
				return Experience.Current;
			}
		}

		public bool Active {
			get {
				if (_controlState == null) return false;
				return _controlState.Active;
			}
		}

		public bool DeepFocus {
			get {
				if (_controlState == null) return false;
				return _controlState.DeepFocus;
			}
		}

		public bool Disabled {
			get {
				if (_controlState == null) return false;
				return _controlState.Disabled;
			}
		}

		public bool Dormant {
			get {
				if (_controlState == null) return false;
				return _controlState.Dormant;
			}
		}

		public bool Enabled {
			get {
				if (_controlState == null) return false;
				return _controlState.Enabled;
			}
		}

		public bool Focus {
			get {
				if (_controlState == null) return false;
				return _controlState.Focus;
			}
		}

		public UIState State {
			get {
				if (_controlState == null) return UIState.None;
				return _controlState.State;
			}
		}

		public bool FocusRequested {
			get {
				// Always false, whatever object is attached.
				return false;
			}
		}

		protected override void OnPropertyChanged(string property) {
			base.OnPropertyChanged(property);
		}

		void ControlState_PropertyChanged(IPropertyObject sender, string property) {
			base.FirePropertyChanged(property);
		}

	}

}
