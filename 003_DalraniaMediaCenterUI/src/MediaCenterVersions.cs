/*
 * Publishes five fixed Version values under named instance properties, each returning one shared
 * static object. Callers can compare another version against them using Version's major-then-minor
 * ordering, so 7.5 falls after 7.0 and before 8.0.
 */
using System;
using Microsoft.MediaCenter.UI;
using Dalrania.Collections;
using Dalrania.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
	public class MediaCenterVersions
	{
		private static readonly Version VersionMCE2005 = new Version(7, 0);
		public Version MCE2005
		{
			get { return VersionMCE2005;}
		}

		private static readonly Version VersionMCE2005RU2 = new Version(7, 5);
		public Version MCE2005RU2
		{
			get {return VersionMCE2005RU2;}
		}

		private static readonly Version VersionVista = new Version(8, 0);
		public Version Vista
		{
			get {return VersionVista;}
		}

		private static readonly Version VersionVistaTVPack = new Version(8, 1);
		public Version VistaTVPack
		{
			get {return VersionVistaTVPack;}
		}

		private static readonly Version VersionWindows7 = new Version(9, 0);
		public Version Windows7
		{
			get {return VersionWindows7;}
		}
	}
}
