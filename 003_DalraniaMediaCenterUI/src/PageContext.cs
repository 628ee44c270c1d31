/*
 * Control context that adds a Title, stored on this instance through a static property key.
 */
namespace Dalrania.MediaCenter.UI {
	using Microsoft.MediaCenter.UI;

	public class PageContext : ControlContext {

		private static readonly PropertyKey<string> TitleKey = new PropertyKey<string>("Title");

		public string Title {
			get {
				return TitleKey[this];
			}
			set {
				TitleKey[this] = value;
			}
		}

		public PageContext() { }

	}

}
