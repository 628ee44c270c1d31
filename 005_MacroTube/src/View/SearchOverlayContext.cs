/*
 * Backs the search overlay, with an OK command that hides the overlay and submits the edited text,
 * and a Cancel command that only hides it. The constructor clears the supplied text, so each
 * overlay opens empty. Settings and Localization are reached through MacroTubeExperience.Current
 * each time they are read.
 */
using System;
using Dalrania;
using Dalrania.MediaCenter.UI;
using Microsoft.MediaCenter.UI;

namespace MacroTube.View {
	public class SearchOverlayContext : OverlayContext {
		private Command _searchCommand;
		private Command _cancelCommand;
		private EditableText _searchText;
		private VirtualList<string> _history = new VirtualList<string>();

		public SearchOverlayContext(EditableText searchText) : base("SearchOverlay", "SEARCH") {
			_searchCommand = new Command(this, "OK", SearchCommand_Invoked);
			_cancelCommand = new Command(this, "Cancel", CancelCommand_Invoked);
			_searchText = searchText;
			_searchText.Value = "";
		}

		public ICommand CancelCommand {
			get {
				return _cancelCommand;
			}
		}

		private MacroTubeExperience Experience {
			get {
				return MacroTubeExperience.Current;
			}
		}

		public VirtualList<string> History {
			get {
				return _history;
			}
		}

		private Localization Localization {
			get {
				return Settings.Localization;
			}
		}

		public ICommand SearchCommand {
			get {
				return _searchCommand;
			}
		}

		public EditableText SearchText {
			get {
				return _searchText;
			}
		}

		private MacroTubeSettings Settings {
			get {
				return Experience.Settings;
			}
		}

		private void CancelCommand_Invoked(object sender, EventArgs e) {
			Hide();
		}

		private void SearchCommand_Invoked(object sender, EventArgs e) {
			Hide();
			// Submit runs after Hide, so whatever acts on the submitted text starts with the
			// overlay already closed.
			SearchText.Submit();
			Debug("Submitted: {0}", SearchText.Value);
		}
	}
}
