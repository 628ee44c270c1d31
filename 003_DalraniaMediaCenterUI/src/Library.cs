/*
 * Resolves UI resource names against one MCML library URI. Names without "://" are treated as
 * relative to the library, and anything else as a full URI. The MCML load happens lazily on first
 * use and is redone after URI changes.
 */
using System;
using Microsoft.MediaCenter.UI;
using Dalrania.Collections;
using Dalrania.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
	public class Library : VirtualModelItem
	{
	  private Experience _experience;
		public Library(Experience experience)
		{
			_experience = experience;
		}

		public Experience Experience
		{
			get { return _experience; }
		}

		private McmlLoadResult _loaded;
		protected McmlLoadResult Loaded
		{
			get
			{
				if (_loaded == null)
				{
					_loaded = Application.LoadMcml(URI);
				}
				return _loaded;
			}
		}

		private Image _noImage;
		public Image NoImage
		{
			get {
				if (_noImage == null)
				{
					// Cached after the first load and kept when URI later changes.
					_noImage = LoadImage("NoImage");
				}
				return _noImage;
			}
		}

		private string _uri;
		public string URI
		{
			get { return _uri; }
			set {
				if (_uri != value)
				{
					_uri = value;
					// Dropping the cached load makes the next read of Loaded reload from the new
					// URI.
					_loaded = null;
					FirePropertyChanged("URI");
				}
			}
		}

		public Image LoadImage(string uri)
		{
			if (uri == null)
				return null;

			if (uri.IndexOf("://") == -1)
				return Loaded.GetImage(uri);

			else return new Image(uri);
		}

		public string ReferenceUI(string uri)
		{
			if (uri == null)
				return null;

			if (uri.IndexOf("://") == -1)
			{
				// Example: with URI U and the name "Page", the result is U followed by "#Page".
				uri = URI + "#" + uri;
			}

			return uri;
		}
	}
}
