/*
 * Opens a service's page, passing a new ServicePageContext for the chosen video service under the
 * "Context" key.
 */
using System.Collections.Generic;
using MacroTube.Model;
using Dalrania.MediaCenter.UI;
using Microsoft.MediaCenter.UI;

namespace MacroTube.View
{
	public class ServicesPageContext : PageContext
	{
		#region Methods
		public void ShowServicePage(VideoService videoService)
		{
			Experience.History.Go("ServicePage", new Dictionary<string, object> { { "Context", new ServicePageContext(videoService) } });
		}
		#endregion
	}
}
