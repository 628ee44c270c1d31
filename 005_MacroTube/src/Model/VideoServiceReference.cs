/*
 * Describes a video service as published in a provider record: its ID, name, image, update URL and
 * version, and whether it is installed. Update copies a Provider's fields in, but only after the
 * IDs match, so the internal constructor sets the ID first. Each instance listens to the current
 * model's VideoServicesModified event to recompute IsInstalled. The Image getter builds its image
 * lazily and prefers a local copy under the model's ProviderPath. When that copy is missing or
 * older than the provider's cached XML, it downloads a fresh one on a worker thread. Install and
 * Uninstall hand the update URL to the model.
 */
using System;
using System.Diagnostics;
using Dalrania.MediaCenter.UI;
using Microsoft.MediaCenter.UI;
using MacroTube.MacroTubeWebService;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using MacroTube.View;

namespace MacroTube.Model
{
	public class VideoServiceReference : VirtualModelItem , ILabelled
	{
		#region Constructors
		public VideoServiceReference() : base()
		{
			// Keeps IsInstalled in step with the model's list of installed services.
			MacroTubeModel.Current.VideoServicesModified += MacroTubeModel_VideoServicesModified;
		}

		internal VideoServiceReference(Provider provider) : this()
		{
			// Must come before Update, which throws when provider.ID differs from ID ignoring
			// case.
			SetID(provider.ID);
			Update(provider);
		}
		#endregion

		#region Public Properties
		public string ID
		{
			get { return IDKey[this]; }
		}

		public bool IsInstalled
		{
			get { return IsInstalledKey[this]; }
		}

		public Image Image
		{
			get
			{
				Image image = ImageKey[this];
				string imageUrl = ImageUrl;

				// For ID "abc" and ImageUrl ending in ".png", the local copy is
				// ProviderPath\abc.png and its age is judged against ProviderPath\abc.xml. A copy
				// created at or after the XML is used as is. An older copy is shown now and
				// replaced in the background.
				if ((image == null) && !String.IsNullOrEmpty(imageUrl))
				{
					string cachedProviderFilename = Path.Combine(Model.ProviderPath, String.Format("{0}.xml", ID));
					string cachedImageFilename = Path.Combine(Model.ProviderPath, String.Format("{0}{1}", ID, Path.GetExtension(imageUrl)));
					bool needToCache = true;

					if (File.Exists(cachedImageFilename))
					{
						// Windows backslashes become forward slashes to form a file URL.
						imageUrl = String.Format("file://{0}", cachedImageFilename.Replace("\\", "/"));

						if (File.GetCreationTime(cachedImageFilename) >= File.GetCreationTime(cachedProviderFilename))
						{
							needToCache = false;
						}
					}

					if (needToCache)
					{
						Experience.ExecuteOnWorkerThread(delegate
						{
							Debug("--- CACHING IMAGE {0} AS {1} ---", ImageUrl, cachedImageFilename);
							WebClient client = new WebClient();
							client.DownloadFile(ImageUrl, cachedImageFilename);
							// Copies the XML's creation time onto the image, so the >= test treats
							// it as current until a newer provider XML appears.
							File.SetCreationTime(cachedImageFilename, File.GetCreationTime(cachedProviderFilename));
							// Swaps in the local copy once the download completes.
							ImageKey[this] = new Image(String.Format("file://{0}", cachedImageFilename.Replace("\\", "/")));
						});
					}

					// The first result shows either the remote URL or the existing local copy.
					image = new Image(imageUrl);
					ImageKey[this] = image;
				}

				return image;
			}
		}

		public string ImageUrl
		{
			get { return ImageUrlKey[this]; }
		}

		public MacroTubeModel Model
		{
			get { return MacroTubeModel.Current; }
		}

		public string Name
		{
			get { return NameKey[this]; }
		}

		public Uri UpdateUrl
		{
			get { return UpdateUrlKey[this]; }
		}

		public Version Version
		{
			get { return VersionKey[this]; }
		}
		#endregion

		#region Methods
		public void Install()
		{
			Model.InstallVideoService(UpdateUrl.ToString());
		}

		protected override void OnPropertyChanged(string property)
		{
			base.OnPropertyChanged(property);

			switch (property)
			{
				case "Name":
					// ILabelled.Label returns Name, so a name change is also announced as a Label
					// change.
					FirePropertyChanged("Label");
					break;
				case "ImageUrl":
					// Drops the cached Image so the next read rebuilds it from the new URL.
					ImageKey[this] = null;
					FirePropertyChanged("Image");
					break;
			}
		}

		protected void SetID(string id)
		{
			IDKey[this] = id;
			// IsInstalled is derived from the ID, so it is recomputed whenever the ID changes.
			UpdateIsInstalled();
		}

		protected void SetImageUrl(string imageUrl)
		{
			if (imageUrl != null)
			{
				// Replaces the {ServicesPath} token, in any letter case, with a file URL to the
				// Providers folder under SharedDataPath. A null URL is stored as null.
				imageUrl = Substitutions.Replace(imageUrl, delegate(Match match)
				{ 
					switch (match.Value.ToLower())
					{
						case "{servicespath}":
							return "file://" + Path.Combine(((MacroTubeExperience)MacroTubeExperience.Current).Settings.SharedDataPath, "Providers");
					}

					return match.Value;
				});
			}

			ImageUrlKey[this] = imageUrl;
		}

		protected void SetName(string name)
		{
			NameKey[this] = name;
		}

		protected void SetUpdateUrl(Uri value)
		{
			UpdateUrlKey[this] = value;
		}

		protected void SetVersion(Version value)
		{
			VersionKey[this] = value;
		}

		public void Uninstall()
		{
			Model.UninstallVideoService(UpdateUrl.ToString());
		}
		#endregion

		#region Internal Methods
		internal void Update(Provider provider)
		{
			// IDs are matched without regard to case.
			if (String.Compare(provider.ID, ID, StringComparison.InvariantCultureIgnoreCase) != 0)
				throw new Exception("Attempt to update a mismatched provider.");

			Description = provider.Description;
			SetImageUrl(Model.GetDevelopmentUrl(provider.ImageUrl));
			SetName(provider.Name);
			SetUpdateUrl(new Uri(Model.GetDevelopmentUrl(provider.UpdateUrl)));
			// The provider version passes through a fixed-point string such as "1.20", which
			// Version reads as major 1, minor 20; it is written with a dot in every culture.
			SetVersion(new Version(provider.Version.ToString("F", System.Globalization.CultureInfo.InvariantCulture)));
		}

		public void UpdateIsInstalled()
		{
			// The service counts as installed when the model's VideoServices holds one with the
			// same ID, ignoring case.
			IsInstalledKey[this] = (MacroTubeModel.Current.VideoServices.Find(service => String.Compare(service.ID, ID, StringComparison.InvariantCultureIgnoreCase) == 0) != null);
		}
		#endregion

		#region ILabelled Members
		string ILabelled.Label
		{
			get { return Name; }
		}
		#endregion

		#region Private Methods
		private void MacroTubeModel_VideoServicesModified()
		{
			UpdateIsInstalled();
		}
		#endregion

		#region Private Fields
		private static readonly Regex Substitutions = new Regex(@"\{(ServicesPath)\}", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		private static readonly PropertyKey<string> IDKey = new PropertyKey<string>("ID", null);
		private static readonly PropertyKey<Image> ImageKey = new PropertyKey<Image>("Image", null);
		private static readonly PropertyKey<string> ImageUrlKey = new PropertyKey<string>("ImageUrl", null);
		private static readonly PropertyKey<bool> IsInstalledKey = new PropertyKey<bool>("IsInstalled", false);
		private static readonly PropertyKey<string> NameKey = new PropertyKey<string>("Name", "unknown");
		private static readonly PropertyKey<Uri> UpdateUrlKey = new PropertyKey<Uri>("UpdateUrl", null);
		private static readonly PropertyKey<Version> VersionKey = new PropertyKey<Version>("Version", new Version(1, 0));
		#endregion
	}
}
