/*
 * Page context whose Experience property returns the base experience cast to MacroTubeExperience.
 */
using Dalrania.MediaCenter.UI;
using Microsoft.MediaCenter.UI;

namespace MacroTube.View
{
	public class MacroTubePageContext : PageContext
	{
		#region Public Properties
		public MacroTubeExperience Experience
		{
			get { return (MacroTubeExperience)base.Experience; }
		}
		#endregion
	}
}
