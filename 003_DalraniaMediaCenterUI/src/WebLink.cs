/*
 * Labelled command that asks Media Center to open its Url as an extensibility page when invoked.
 * Label and Url default to empty strings and raise change notifications through property keys.
 */
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Dalrania.Collections;
using Dalrania.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
	public class WebLink : VirtualCommand, ILabelled
	{
		private static readonly PropertyKey<string> UrlKey = new PropertyKey<string>("Url", "");

		private static readonly PropertyKey<string> LabelKey = new PropertyKey<string>("Label", "");

		public WebLink() : this("", "") { }

		/// <summary>
		/// Both values go through property keys, so assigning an empty string keeps the default and
		/// fires nothing.
		/// </summary>
		public WebLink(string label, string url)
		{
			Label = label;
			Url = url;
		}

    public string Url
    {
      get { return WebLink.UrlKey[this]; }
      set { WebLink.UrlKey[this] = value; }
    }

    protected override void OnInvoked()
    {
      // Navigation is requested before the base OnInvoked call runs.
      AddInHost.Current.MediaCenterEnvironment.NavigateToPage(PageId.ExtensibilityUrl, this.Url);
      base.OnInvoked();
    }

    public string Label
    {
      get { return WebLink.LabelKey[this]; }
      set { WebLink.LabelKey[this] = value; }
    }
	}
}
