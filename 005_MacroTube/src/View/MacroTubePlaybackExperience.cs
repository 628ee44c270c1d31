/*
 * Sets up a Media Center experience for playback. The constructor points the markup library at the
 * assembly's embedded resource library. The experience reports a fixed name and the executing
 * assembly's version. On launch it sets the host background before the base launch runs.
 */
using System;
using Microsoft.MediaCenter.UI;
using Dalrania.MediaCenter.UI;
using System.Reflection;
using Dalrania.MediaCenter;

namespace MacroTube.View
{
	/// <summary>
	/// Separate experience that hosts video playback under its own name; it shares MacroTube's app
	/// ID, the product it belongs to.
	/// </summary>
	public class MacroTubePlaybackExperience : Dalrania.MediaCenter.UI.Experience
	{
		#region Constructors
		public MacroTubePlaybackExperience()
			: base()
		{
			Library.URI = "resx://MacroTube/MacroTube.Resources/Library";
		}
		#endregion

		#region Overrides
		protected override string AppCompany
		{
			get { return "Dalrania"; }
		}

		protected override Guid AppID
		{
			get { return _appId; }
		}

		protected override string AppName
		{
			get { return "MacroTube Player"; }
		}

		protected override Version AppVersion
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version; }
		}

		protected override void Launch()
		{
			// The background is black in OpenTV mode, and it is set before base.Launch so the base
			// launch starts with these settings.
			Host.MediaCenterEnvironment.BackgroundColor = Color.Black;
			Host.MediaCenterEnvironment.BackgroundMode = Microsoft.MediaCenter.BackgroundModes.OpenTV;
			base.Launch();
		}
		#endregion

		#region Private Fields
		private static readonly Guid _appId = new Guid("67D3B81C-83CD-4e92-A0A3-453AF26B0125");
		#endregion
	}
}
