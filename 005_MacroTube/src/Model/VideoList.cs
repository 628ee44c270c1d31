/*
 * Keeps a list of Video objects that grows one page at a time as the user's position moves toward
 * its end. Setting CurrentIndex moves InterestIndex, and the InterestIndex change notice calls
 * FillReadAhead. That method asks for another page whenever fewer than MinimumReadAhead items lie
 * downloaded beyond the interest point. The page callback runs on a worker thread, and
 * ProcessResults parses its XML on the application thread. ProcessResults then calls FillReadAhead
 * again, so pages keep coming until the read-ahead is met or the feed is complete. _inRequest
 * allows only one request at a time, and DownloadingCount drives IsDownloading.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using Dalrania;
using Dalrania.MediaCenter.UI;
using Microsoft.MediaCenter.UI;

namespace MacroTube.Model {
	public class VideoList : VirtualList<Video> {
		private const int PageSize = 10;
		private static readonly PropertyKey<int> CurrentIndexKey = new PropertyKey<int>("CurrentIndex", -1);
		private static readonly PropertyKey<int> DownloadedCountKey = new PropertyKey<int>("DownloadedCount", 0);
		private static readonly PropertyKey<int> DownloadingCountKey = new PropertyKey<int>("DownloadingCount", 0);
		private static readonly PropertyKey<int> InterestIndexKey = new PropertyKey<int>("InterestIndex", -1);
		private static readonly PropertyKey<bool> IsCompleteKey = new PropertyKey<bool>("IsComplete", false);
		private static readonly PropertyKey<bool> IsDownloadingKey = new PropertyKey<bool>("IsDownloading", false);
		/// <summary>
		/// Fetches one page as XML from the page number, the item offset and the page size; a null
		/// callback disables loading.
		/// </summary>
		private readonly UpdateVideosCallback _callback;
		private VideoService _service;
		/// <summary>
		/// Page number and item offset of the next request. ProcessResults advances the offset per
		/// parsed item and the page once per response.
		/// </summary>
		private int _nextPage = 0;
		private int _nextOffset = 0;
		private int _minimumReadAhead = 50;
		private bool _inRequest = false;
		/// <summary>
		/// Matches relative dates such as "3 hours ago +0000"; group 1 is the hour count.
		/// </summary>
		private Regex _parseDateElapsedHours = new Regex(@"([0-9]*) hour(?:s?) ago \+0000", RegexOptions.Compiled);
		private Regex _parseDateYesterday = new Regex(@"Yesterday \+0000", RegexOptions.Compiled);

		/// <summary>
		/// InterestIndex is still -1 here, so this call starts no download.
		/// </summary>
		internal VideoList(VideoService service, UpdateVideosCallback callback, int minimumReadAhead) {
			_callback = callback;
			_service = service;
			_minimumReadAhead = minimumReadAhead;
			FillReadAhead();
		}

		[MarkupVisible]
		internal VideoList() {
			_callback = null;
			_service = null;
		}

		public Video Current {
			get {
				if (CurrentIndex >= 0 && CurrentIndex < Count) {
					return this[CurrentIndex];
				} else return null;
			}
		}

		public int CurrentIndex {
			get {
				return CurrentIndexKey[this];
			}
			set {
				CurrentIndexKey[this] = value;
			}
		}

		public int DownloadedCount {
			get {
				return DownloadedCountKey[this];
			}
			private set {
				DownloadedCountKey[this] = value;
			}
		}

		private int DownloadingCount {
			get {
				return DownloadingCountKey[this];
			}
			set {
				DownloadingCountKey[this] = value;
			}
		}

		public int InterestIndex {
			get {
				return InterestIndexKey[this];
			}
			set {
				InterestIndexKey[this] = value;
			}
		}

		public bool IsComplete {
			get {
				return IsCompleteKey[this];
			}
			private set {
				IsCompleteKey[this] = value;
			}
		}

		public bool IsDownloading {
			get {
				return IsDownloadingKey[this];
			}
			private set {
				IsDownloadingKey[this] = value;
			}
		}

		private int NextOffset {
			get {
				return _nextOffset;
			}
		}

		private int NextPage {
			get {
				return _nextPage;
			}
		}

		public int MinimumReadAhead {
			get {
				return _minimumReadAhead;
			}
		}
		
		public VideoService Service {
			get {
				return _service;
			}
		}

		private void FillReadAhead() {
			if (_inRequest || _callback == null) return;
			// Example: with InterestIndex 5, MinimumReadAhead 50 and DownloadedCount 40, 55 > 40
			// requests a page. After 10 items arrive the count is 50, and 55 > 50 requests again.
			// At 60 the condition fails and loading stops.
			if (!IsComplete && InterestIndex != -1 && InterestIndex + MinimumReadAhead > DownloadedCount) {
				_inRequest = true;
				DownloadingCount += 1;
				Experience.ExecuteOnWorkerThread(delegate() {
					XmlDocument xml = _callback(_nextPage, _nextOffset, PageSize);
					// A failed request gives no document: the request ends and IsDownloading clears,
					// and the page is asked for again when the interest index moves.
					if (xml == null || xml.DocumentElement == null) {
						Experience.ExecuteOnApplicationThread(delegate() {
							_inRequest = false;
							DownloadingCount -= 1;
						});
						return;
					}
					Experience.ExecuteOnApplicationThread(delegate() {
						ProcessResults(xml);
						DownloadingCount -= 1;
					});
				});
			}
		}
		
		protected override void OnPropertyChanged(string property) {
			base.OnPropertyChanged(property);
			switch (property) {
			case "InterestIndex":
				FillReadAhead();
				break;
			case "CurrentIndex":
				FirePropertyChanged("Current");
				// Moving the selection makes it the interest point, which triggers FillReadAhead
				// through the InterestIndex case; -1 leaves the interest point where it was.
				if (CurrentIndex != -1 && InterestIndex != CurrentIndex) InterestIndex = CurrentIndex;
				break;
			case "DownloadingCount":
				IsDownloading = DownloadingCount != 0;
				break;
			}
		}
		
		/// <summary>
		/// Tries the standard parser first, then the two relative formats. "Yesterday +0000"
		/// becomes local midnight of the previous day, and "3 hours ago +0000" becomes now minus 3
		/// hours. If any step throws, the date stays at defaultValue.
		/// </summary>
		private DateTime ParseDate(string value, DateTime defaultValue) {
			DateTime date = defaultValue;
			try {
				if (!DateTime.TryParse(value, out date)) {
					date = defaultValue;
					if (_parseDateElapsedHours.IsMatch(value)) {
						date = DateTime.Now.AddHours(-int.Parse(_parseDateElapsedHours.Replace(value, @"$1")));
					} else if (_parseDateYesterday.IsMatch(value)) {
						date = DateTime.Now.AddDays(-1);
						date = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
					} else {
						Log.Emit(string.Format("Could not parse date: {0}", value));
					}
				}
			} catch (Exception) {
				Log.Emit("Could not parse date: {0}", value);
			}
			return date;
		}
		
		private double ParseDouble(string value, double defaultValue) {
			// Feeds write numbers with a dot, whatever the culture; an unparseable value gives
			// defaultValue.
			double result;
			return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}
		
		/// <summary>
		/// Parses the same way as ParseDouble; ProcessResults passes float.MinValue as the default
		/// so that an unparseable rating leaves the video unrated.
		/// </summary>
		private float ParseFloat(string value, float defaultValue) {
			float result;
			return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}
		
		private void ProcessResults(XmlDocument xml) {
			int count = 0;
			foreach (XmlNode itemNode in xml.DocumentElement.ChildNodes) {
				if (itemNode.NodeType == XmlNodeType.Element && itemNode.Name == "item") {
					// DownloadedCount counts parsed items, including those later skipped for
					// lacking a video URL, so read-ahead is measured against what the feed
					// returned.
					DownloadedCount += 1;
					count++;
					++_nextOffset;
					XmlElement itemElement = itemNode as XmlElement;
					Video video = new Video(Service);
					video.Date = ParseDate(itemElement.Attributes["date"].Value, DateTime.Now);
					video.Description = itemElement["description"].InnerText;
					video.Duration = TimeSpan.FromSeconds(ParseDouble(itemElement.Attributes["duration"].Value, 0.0));
					video.Rating = ParseFloat(itemElement.Attributes["rating"].Value, float.MinValue);
					video.Title = itemElement.Attributes["title"].Value;
					if (itemElement["thumbnails"] != null) {
						string url = null;
						int maxWidth = 0;
						// Keeps the URL of the widest thumbnail, and all three sizes share it;
						// thumbnails with width 0 or less are never chosen.
						foreach (XmlNode thumbnailNode in itemElement["thumbnails"]) {
							XmlElement thumbnailElement = thumbnailNode as XmlElement;
							if (thumbnailElement != null) {
								int width = int.Parse(thumbnailElement.Attributes["width"].Value);
								if (width > maxWidth) {
									maxWidth = width;
									url = thumbnailElement.Attributes["url"].Value;
								}
							}
						}
						if (!string.IsNullOrEmpty(url)) {
							video.SmallThumbnailUrl = url;
							video.MediumThumbnailUrl = url;
							video.LargeThumbnailUrl = url;
						}
					}
					if (itemElement["videos"] != null) {
						// Only the first element child of videos supplies the play URL.
						foreach (XmlNode videoNode in itemElement["videos"]) {
							XmlElement videoElement = videoNode as XmlElement;
							if (videoElement != null) {
								video.VideoUrl = videoElement.Attributes["url"].Value;
								break;
							}
						}
					}
					// Adding is queued for idle, so items reach the list after this method has
					// already returned.
					Experience.Current.ExecuteOnIdle(delegate() {
						if (Count < int.MaxValue) {
							// An item without a playable URL is skipped.
							if (!string.IsNullOrEmpty(video.VideoUrl)) Add(video);
						} else {
							// A full list is complete, which stops further page loads.
							IsComplete = true;
						}
					});
				}
			}
			_nextPage++;
			// A page with no items, or a service that serves only one page, ends loading; once
			// IsComplete is true it stays true.
			if (!IsComplete) IsComplete = count == 0 || !Service.IsMultiPage;
			_inRequest = false;
			// Clearing _inRequest before calling FillReadAhead lets the next page be requested at
			// once if the read-ahead is still short.
			FillReadAhead();
		}
	}
}
