/*
 * Keeps one shared list of video services and tells listeners whenever that list changes.
 * Initialize must run first, because it sets the provider folder that install and uninstall both
 * use. Initialize builds a service from each XML file in that folder. InstallVideoService
 * downloads a service's file into the folder and adds the service to the list.
 * UninstallVideoService removes the service and deletes its files. Every clear, insert, remove or
 * set on the list goes through OnVideoServicesModified, which calls the event's subscribers and
 * then raises a property change with the same name.
 */
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Xsl;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using System.Security.Cryptography;
using Dalrania.MediaCenter.UI;
using Dalrania;
using Dalrania.Collections;

namespace MacroTube.Model
{
	#region UpdateVideosCallback
	public delegate XmlDocument UpdateVideosCallback(int page, int offset, int count);
	#endregion

    #region MacroTubeModel
    public class MacroTubeModel : VirtualModelItem
    {
		#region Private Fields

		private static readonly PropertyKey<int> VideoListReadAheadKey = new PropertyKey<int>("VideoListReadAhead", 50);
		private static readonly PropertyKey<int> VideoListMaximumResultsKey = new PropertyKey<int>("VideoListMaximumResults", int.MaxValue);

		/// <summary>
		/// Created once, when the type is first used; because the constructor is private, Current
		/// always returns this same instance.
		/// </summary>
		private static MacroTubeModel _current = new MacroTubeModel();

		/// <summary>
		/// Backing store for the VideoServicesModified event accessors; it is null while nobody is
		/// subscribed, which is why OnVideoServicesModified checks it before calling.
		/// </summary>
		private EmptyDelegate _onVideoServicesModifiedDelegate;
		/// <summary>
		/// Null until Initialize runs; InstallVideoService and UninstallVideoService both build
		/// file paths from it.
		/// </summary>
		private string _providerPath;
		private ListDataSet<VideoService> _videoServices = new ListDataSet<VideoService>();

		#endregion

		public event EmptyDelegate VideoServicesModified
		{
			add { _onVideoServicesModifiedDelegate += value; }
			remove { _onVideoServicesModifiedDelegate -= value; }
		}

		#region Constructors

		/// <summary>
		/// Hooks all four list notifications, so any change to VideoServices, including one made by
		/// outside code through the public property, raises VideoServicesModified.
		/// </summary>
		private MacroTubeModel()
		{
			_videoServices.Cleared += new NotifyingListClearDelegate<VideoService>(VideoServices_Cleared);
			_videoServices.Inserted += new NotifyingListInsertDelegate<VideoService>(VideoServices_Inserted);
			_videoServices.Removed += new NotifyingListRemoveDelegate<VideoService>(VideoServices_Removed);
			_videoServices.Set += new NotifyingListSetDelegate<VideoService>(VideoServices_Set);
		}

		#endregion

		public static MacroTubeModel Current
		{
			get
			{
				return _current;
			}
		}

		public string ProviderPath
		{
			get { return _providerPath; }
		}

		public int VideoListMaximumResults
		{
			get { return VideoListMaximumResultsKey[this]; }
			set { VideoListMaximumResultsKey[this] = value; }
		}

        public int VideoListReadAhead
        {
            get { return VideoListReadAheadKey[this]; }
            set { VideoListReadAheadKey[this] = value; }
        }

		public ListDataSet<VideoService> VideoServices
		{
			get { return _videoServices; }
		}

		#region Public Methods

		/// <summary>
		/// Outside the development environment the URL is returned unchanged; inside it, the two
		/// known host prefixes are swapped for their local counterparts and the rest of the URL is
		/// kept. The match is case-sensitive.
		/// </summary>
		internal string GetDevelopmentUrl(string url)
		{
			if (Experience.Current.Settings.IsDevelopmentEnvironment)
			{
				return url
					.Replace("//www.dalrania.example/", "//local.www.dalrania.example/")
					.Replace("//services.dalrania.example/", "//local.services.dalrania.example/");
			}
			else
				return url;
		}

		/// <summary>
		/// Scans only the top level of the folder for *.xml files and skips services that report
		/// Enabled false after Initialize. The list is not cleared first, so calling this twice
		/// appends the same services again. A missing folder is logged and leaves the list
		/// unchanged.
		/// </summary>
		public void Initialize(string path)
		{
			_providerPath = path;

			if (Directory.Exists(path))
			{
				foreach (string file in Directory.GetFiles(path, "*.xml", SearchOption.TopDirectoryOnly))
				{
					XsltVideoService service = new XsltVideoService(file);
					service.Initialize();

					if (service.Enabled)
						VideoServices.Add(service);
				}
			}
			else
			{
				Debug("** PROVIDER PATH NOT FOUND: {0} **", path);
			}
		}

		public void InstallVideoService(string updateUrl)
		{
			try
			{
				// The service is built and initialized from the URL before anything is downloaded,
				// so a failure here leaves the folder untouched.
				XsltVideoService service = new XsltVideoService(updateUrl);
				service.Initialize();

				Debug("--- INSTALLING VIDEO SERVICE: {0} - {1} ---", service.ID, updateUrl);

				if (!Directory.Exists(_providerPath))
				{
					Directory.CreateDirectory(_providerPath);
				}

				WebClient client = new WebClient();
				// The saved file name is the last segment of the URL, for example "abc.xml".
				// UninstallVideoService derives "abc" from that same URL to find the service and
				// its files, and Initialize picks the file up on the next start.
				client.DownloadFile(updateUrl, Path.Combine
					(_providerPath, Path.GetFileName(updateUrl)));
				
				VideoServices.Add(service);

				Debug("--- INSTALLED VIDEO SERVICE: {0} ---", service.ID);
			}
			catch (Exception e)
			{
				// Any failure, including a failed download, is logged and swallowed, so callers
				// get no error. If the download throws, the service is never added.
				Debug(string.Format("*** ERRROR INSTALLING VIDEO SERVICE: {0} ***", updateUrl), e);
			}
		}

		/// <summary>
		/// Direct subscribers are called before the property-change notification.
		/// </summary>
		private void OnVideoServicesModified()
		{
			if (_onVideoServicesModifiedDelegate != null)
				_onVideoServicesModifiedDelegate();
			FirePropertyChanged("VideoServicesModified");
		}

		/// <summary>
		/// Takes the ID from the URL's file name without its extension, so ".../abc.xml" gives
		/// "abc". It removes the first service whose ID matches ignoring case, then deletes every
		/// file matching "abc.*" in the provider folder. The files are deleted even if no service
		/// matched.
		/// </summary>
		public void UninstallVideoService(string updateUrl)
		{
			try
			{
				string id = Path.GetFileNameWithoutExtension(updateUrl);

				Debug("--- UNINSTALLING VIDEO SERVICE: {0} - {1} ---", id, updateUrl);

				VideoService service = VideoServices.Find(
					delegate(VideoService item)
					{
						return string.Compare(item.ID, id, StringComparison.InvariantCultureIgnoreCase) == 0;
					}
				);
				if (service != null)
				{
					VideoServices.Remove(service);
				}

				string[] files = Directory.GetFiles(_providerPath, string.Format("{0}.*", id));
				if (files != null)
				{
					foreach (string file in files)
					{
						File.Delete(file);
					}
				}

				Debug("--- UNINSTALLED VIDEO SERVICE: {0} ---", id);
			}
			catch (Exception e)
			{
				Debug(string.Format("*** ERRROR INSTALLING VIDEO SERVICE: {0} ***", updateUrl), e);
			}
		}

		#endregion

		/// <summary>
		/// Each list handler ignores its arguments and only raises the shared notification.
		/// </summary>
		private void VideoServices_Cleared(NotifyingList<VideoService> list)
		{
			OnVideoServicesModified();
		}

		private void VideoServices_Inserted(NotifyingList<VideoService> list, int index, VideoService item)
		{
			OnVideoServicesModified();
		}

		private void VideoServices_Removed(NotifyingList<VideoService> list, int index, VideoService item)
		{
			OnVideoServicesModified();
		}

		private void VideoServices_Set(NotifyingList<VideoService> list, int index, VideoService oldValue, VideoService newValue)
		{
			OnVideoServicesModified();
		}
	}
    #endregion
}
