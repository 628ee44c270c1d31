/*
 * Holds one video's metadata, storing most values through static PropertyKey objects indexed by
 * this instance instead of in fields. Thumbnail images are built from their URL properties on
 * first read and cached under their own keys. OnPropertyChanged turns a change to a URL or to
 * Rating into a change notice for the Image or IsRated property that depends on it. Play resolves
 * the stored URL through VideoService, hands one item to the Media Center player and goes full
 * screen, keeping a busy indicator up until that finishes or fails.
 */
using System;
using System.Text.RegularExpressions;
using Dalrania;
using Dalrania.MediaCenter.UI;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;

namespace MacroTube.Model {
	public class Video : VirtualModelItem {
		/// <summary>
		/// Matches the placeholders {Transcoder.Server}, {Video.Title} and {Video.Duration} in any
		/// letter case.
		/// </summary>
		private static readonly Regex Substitutions = new Regex(@"\{(Transcoder\.Server|Video\.Title|Video\.Duration)\}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// The second argument of each key is the value read back for an instance that has none
		/// stored.
		/// </summary>
		private static readonly PropertyKey<DateTime> DateKey = new PropertyKey<DateTime>("Date", DateTime.MinValue);
		private static readonly PropertyKey<TimeSpan> DurationKey = new PropertyKey<TimeSpan>("Duration", TimeSpan.MinValue);
		/// <summary>
		/// float.MinValue marks a video with no rating; ProcessResults stores it when the rating
		/// attribute does not parse.
		/// </summary>
		private static readonly PropertyKey<float> RatingKey = new PropertyKey<float>("Rating", float.MinValue);
		/// <summary>
		/// The Image keys start at null so each thumbnail getter knows it still has to build the
		/// image from its URL.
		/// </summary>
		private static readonly PropertyKey<Image> SmallThumbnailKey = new PropertyKey<Image>("SmallThumbnail", null);
		private static readonly PropertyKey<string> SmallThumbnailUrlKey = new PropertyKey<string>("SmallThumbnailUrl", "");
		private static readonly PropertyKey<Image> MediumThumbnailKey = new PropertyKey<Image>("MediumThumbnail", null);
		private static readonly PropertyKey<string> MediumThumbnailUrlKey = new PropertyKey<string>("MediumThumbnailUrl", "");
		private static readonly PropertyKey<Image> LargeThumbnailKey = new PropertyKey<Image>("LargeThumbnail", null);
		private static readonly PropertyKey<string> LargeThumbnailUrlKey = new PropertyKey<string>("LargeThumbnailUrl", "");
		private static readonly PropertyKey<string> TitleKey = new PropertyKey<string>("Title", "");
		private static readonly PropertyKey<string> VideoUrlKey = new PropertyKey<string>("VideoUrl", "");
		private VideoService _service;

		public Video(VideoService service) : base(service) {
			_service = service;
		}
		
		public DateTime Date {
			get {
				return DateKey[this];
			}
			set {
				DateKey[this] = value;
			}
		}
		
		public TimeSpan Duration {
			get {
				return DurationKey[this];
			}
			set {
				DurationKey[this] = value;
			}
		}
		
		/// <summary>
		/// Compares the stored value, since the getter returns 0.5 when unset.
		/// </summary>
		public bool IsRated {
			get {
				return RatingKey[this] != RatingKey.DefaultValue;
			}
		}
		
		/// <summary>
		/// Builds the Image from LargeThumbnailUrl on the first read and caches it, so later reads
		/// return that same object; with an empty URL it returns null and caches nothing. The other
		/// two thumbnail getters work the same way.
		/// </summary>
		public Image LargeThumbnail {
			get {
				Image thumbnail = LargeThumbnailKey[this];
				if (thumbnail == null && !string.IsNullOrEmpty(LargeThumbnailUrl)) {
					thumbnail = new Image(LargeThumbnailUrl);
					LargeThumbnailKey[this] = thumbnail;
				}
				return thumbnail;
			}
		}
		
		public string LargeThumbnailUrl {
			get {
				return LargeThumbnailUrlKey[this];
			}
			set {
				LargeThumbnailUrlKey[this] = value;
			}
		}
		
		public Image MediumThumbnail {
			get {
				Image thumbnail = MediumThumbnailKey[this];
				if (thumbnail == null && !string.IsNullOrEmpty(MediumThumbnailUrl)) {
					thumbnail = new Image(MediumThumbnailUrl);
					MediumThumbnailKey[this] = thumbnail;
				}
				return thumbnail;
			}
		}
		
		public string MediumThumbnailUrl {
			get {
				return MediumThumbnailUrlKey[this];
			}
			set {
				MediumThumbnailUrlKey[this] = value;
			}
		}
		
		/// <summary>
		/// An unset rating reads as 0.5. For example, a rating attribute of "4.5" reads back as 4.5
		/// with IsRated true, while an unparseable one stores float.MinValue, which reads as 0.5
		/// with IsRated false.
		/// </summary>
		public float Rating {
			get {
				return RatingKey[this] != RatingKey.DefaultValue ? RatingKey[this] : 0.5F;
			}
			set {
				RatingKey[this] = value;
			}
		}
		
		public Image SmallThumbnail {
			get {
				Image thumbnail = SmallThumbnailKey[this];
				if (thumbnail == null && !string.IsNullOrEmpty(SmallThumbnailUrl)) {
					thumbnail = new Image(SmallThumbnailUrl);
					SmallThumbnailKey[this] = thumbnail;
				}
				return thumbnail;
			}
		}
		
		public string SmallThumbnailUrl {
			get {
				return SmallThumbnailUrlKey[this];
			}
			set {
				SmallThumbnailUrlKey[this] = value;
			}
		}

		public string Title {
			get {
				return TitleKey[this];
			}
			set {
				TitleKey[this] = value;
			}
		}

		public string VideoUrl {
			get {
				return VideoUrlKey[this];
			}
			set {
				VideoUrlKey[this] = value;
			}
		}
		
		/// <summary>
		/// Raises the notice for each property derived from the one that changed, so bindings on
		/// LargeThumbnail or IsRated refresh when their source URL or Rating is set.
		/// </summary>
		protected override void OnPropertyChanged(string property) {
			base.OnPropertyChanged(property);
			switch (property) {
			case "LargeThumbnailUrl":
				FirePropertyChanged("LargeThumbnail");
				break;
			case "MediumThumbnailUrl":
				FirePropertyChanged("MediumThumbnail");
				break;
			case "Rating":
				FirePropertyChanged("IsRated");
				break;
			case "SmallThumbnailUrl":
				FirePropertyChanged("SmallThumbnail");
				break;
			}
		}

		/// <summary>
		/// Shows the busy indicator at once and does the work on idle. The indicator is popped
		/// exactly once on each path: on an empty resolved URL, on an exception, or after the
		/// switch to full screen.
		/// </summary>
		public void Play() {
			Experience.Current.PushBusy();
			Experience.Current.ExecuteOnIdle(delegate() {
				try {
					string url = VideoUrl;
					// The stored feed URL is passed through VideoService before playback; an empty
					// result means nothing can be played.
					url = VideoService.GetVideoUrl(url);
					Debug("Play URL: {0}", url);
					if (string.IsNullOrEmpty(url)) {
						Experience.Current.PopBusy();
						AddInHost.Current.MediaCenterEnvironment.Dialog("This video is either no longer available, or unplayable for technical reasons.", "Video Error", DialogButtons.Ok, -1, true);
						return;
					}
					// The player gets a one-item collection, with Description copied into all
					// three description fields.
					MediaCollectionItem item = new MediaCollectionItem();
					item.FriendlyData["CreationTime"] = Date;
					item.FriendlyData["Duration"] = Duration;
					item.FriendlyData["Description"] = Description;
					item.FriendlyData["ShortDescription"] = Description;
					item.FriendlyData["Synopsis"] = Description;
					item.FriendlyData["Title"] = Title;
					item.Media = url;
					MediaCollection items = new MediaCollection();
					items.Add(item);
					AddInHost.Current.MediaCenterEnvironment.PlayMedia(MediaType.Video, items, false);
					// Going full screen is queued for the next idle pass, after PlayMedia has been
					// handed the collection.
					Experience.Current.ExecuteOnIdle(delegate() {
						AddInHost.Current.MediaCenterEnvironment.MediaExperience.GoToFullScreen();
						Experience.Current.PopBusy();
					});
				} catch (Exception e) {
					// Any failure while resolving or starting playback pops the busy indicator and
					// shows the same dialog as an empty URL.
					Experience.Current.PopBusy();
					Debug("Error playing video", e);
					AddInHost.Current.MediaCenterEnvironment.Dialog("This video is either no longer available, or unplayable for technical reasons.", "Video Error", DialogButtons.Ok, -1, true);
				}
			});
		}
	}
}
