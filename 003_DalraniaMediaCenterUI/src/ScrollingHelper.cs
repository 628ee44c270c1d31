/*
 * Model item with no members beyond a public parameterless constructor.
 */
namespace Dalrania.MediaCenter.UI {
	using Microsoft.MediaCenter.UI;
	using Dalrania.MediaCenter;

	public class ScrollingHelper : VirtualModelItem {

		public ScrollingHelper() { }

	}

}
