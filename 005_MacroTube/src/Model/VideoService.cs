/*
 * Abstract base for a video service that holds its categories and sort orders and exposes them as
 * per-category video lists. Its flags are stored through property keys with fixed defaults. A
 * static registry of video providers turns source URLs into download URLs. GetVideoList builds
 * each list on first request and keeps it in a static two-level cache. The list fetches its pages
 * through the subclass's GetCategoryResults, with the category and sort order bound into a
 * closure.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;
using Microsoft.MediaCenter.UI;
using Dalrania.MediaCenter.UI;

namespace MacroTube.Model
{
	public abstract class VideoService : VideoServiceReference
	{
		#region Constructors
		public VideoService()
			: base()
		{
			_noVideos = new VideoList();
		}
		#endregion

		#region Public Properties
		public ListDataSet<VideoServiceCategory> Categories
		{
			get { return _categories; }
		}

		public VideoServiceSortOrder DefaultSortOrder
		{
			get
			{
				// Returns the first sort order flagged as default. If none is flagged, it falls
				// back to the first entry: with orders [A, B*, C] it gives B, and with [A, B, C]
				// it gives A.
				foreach (VideoServiceSortOrder sortOrder in SortOrders)
				{
					if (sortOrder.IsDefaultSortOrder)
					{
						return sortOrder;
					}
				}

				return SortOrders[0];
			}
		}

		public bool Enabled
		{
			// Backed by EnabledKey, which defaults to true; subclasses change it only through
			// SetEnabled.
			get { return EnabledKey[this]; }
		}

		public int FirstOffset
		{
			get { return FirstOffsetKey[this]; }
			set { FirstOffsetKey[this] = value; }
		}

		public int FirstPage
		{
			get { return FirstPageKey[this]; }
			set { FirstPageKey[this] = value; }
		}

		public bool IsMultiPage
		{
			get { return IsMultiPageKey[this]; }
			set { IsMultiPageKey[this] = value; }
		}

		public bool IsSearchable
		{
			get { return IsSearchableKey[this]; }
			set { IsSearchableKey[this] = value; }
		}

		public VideoList NoVideos
		{
			get { return _noVideos; }
		}

		public ListDataSet<VideoServiceSortOrder> SortOrders
		{
			get { return _sortOrders; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// The registry is static, so providers added here serve every service, and GetVideoUrl
		/// tests them in the order they were added.
		/// </summary>
		public static void AddProvider(VideoProvider provider)
		{
			_providers.Add(provider);
		}

		public static string GetVideoUrl(string sourceUrl)
		{
			// The first provider that claims the URL supplies the download URL. IsProvider is
			// called a second time here only to feed the debug message.
			foreach (VideoProvider provider in _providers)
			{
				Debug(typeof(VideoService), String.Format("Is Provider ({0}): {1}", provider.GetType().FullName, provider.IsProvider(sourceUrl)));

				if (provider.IsProvider(sourceUrl))
				{
					return provider.GetDownloadUrl(sourceUrl);
				}
			}

			// A URL that no provider claims is returned unchanged.
			return sourceUrl;
		}

		/// <summary>
		/// Looks up the cache by category, then by sort order, creating the inner dictionary on
		/// first use. Later calls with the same pair return the same VideoList instance, and
		/// ServicePageContext compares that instance to decide whether the shown list changed.
		/// </summary>
		public VideoList GetVideoList(VideoServiceCategory category, VideoServiceSortOrder sortOrder)
		{
			VideoList videoList;

			if (!ListCache.ContainsKey(category))
			{
				ListCache[category] = new Dictionary<VideoServiceSortOrder, VideoList>();
			}

			Dictionary<VideoServiceSortOrder, VideoList> categorySortOrders = ListCache[category];

			if (!categorySortOrders.TryGetValue(sortOrder, out videoList))
			{
				// Each list reads 20 videos ahead through GetCategoryResults, with category and sort
				// order fixed by the closure.
				videoList = new VideoList(this, (page, offset, count) => GetCategoryResults(category, sortOrder, page, offset, count), 20);
				categorySortOrders[sortOrder] = videoList;
			}

			return videoList;
		}
		#endregion

		#region Protected Methods
		protected internal virtual void Initialize()
		{
		}

		protected void SetEnabled(bool value)
		{
			EnabledKey[this] = value;
		}

		protected virtual void Uninitialize()
		{
		}
		#endregion

		#region Protected Abstract Methods
		/// <summary>
		/// Called back by each VideoList built in GetVideoList to fetch a page of results as XML,
		/// identified by page, offset and count.
		/// </summary>
		protected abstract XmlDocument GetCategoryResults(VideoServiceCategory category, VideoServiceSortOrder sortOrder, int page, int offset, int count);

		protected abstract XmlDocument GetSearchResults(string query, VideoServiceSortOrder sortOrder, int page, int offset, int count);
		#endregion
		#region Public Abstract Methods
		public abstract VideoList Search(string query);
		#endregion

		#region Private Methods
		private void SortOrderChoice_ChosenChanged(object sender, EventArgs e)
		{
		}

		private void CategoryChoice_ChosenChanged(object sender, EventArgs e)
		{
		}
		#endregion

		#region Private Fields
		private ListDataSet<VideoServiceCategory> _categories = new ListDataSet<VideoServiceCategory>();
		private ListDataSet<VideoServiceSortOrder> _sortOrders = new ListDataSet<VideoServiceSortOrder>();
		private VideoList _noVideos;

		private static List<VideoProvider> _providers = new List<VideoProvider>();
		private static readonly PropertyKey<bool> EnabledKey = new PropertyKey<bool>("Enabled", true);
		private static readonly PropertyKey<int> FirstOffsetKey = new PropertyKey<int>("FirstOffset", 1);
		private static readonly PropertyKey<int> FirstPageKey = new PropertyKey<int>("FirstPage", 1);
		private static readonly PropertyKey<bool> IsMultiPageKey = new PropertyKey<bool>("IsMultiPage", true);
		private static readonly PropertyKey<bool> IsSearchableKey = new PropertyKey<bool>("IsSearchable", false);
		/// <summary>
		/// Static, so every VideoService instance shares it; the outer key is the category and the
		/// inner key is the sort order.
		/// </summary>
		private static readonly Dictionary<VideoServiceCategory, Dictionary<VideoServiceSortOrder, VideoList>> ListCache = new Dictionary<VideoServiceCategory, Dictionary<VideoServiceSortOrder, VideoList>>();
		#endregion
	}
}
