/*
 * Page context for one video service, with two Choices over the service's categories and sort
 * orders. A change to either Choice runs GetCurrentVideoList, which picks hide and show animations
 * from the direction of the change. It then fetches the cached list for the pair and publishes it
 * as Videos. Every list shown is also gathered in VideoLists. Search reuses or adds a search
 * category, trims older searches to the configured count and switches to the search sort order.
 */
using System.Collections;
using System.Collections.Generic;
using MacroTube.Model;
using Microsoft.MediaCenter.UI;
using System;
using Dalrania.MediaCenter;
using Dalrania.MediaCenter.UI;
using MacroTube.MacroTubeWebService;

namespace MacroTube.View
{
	public class ServicePageContext : MacroTubePageContext
	{
		#region Constructors
		public ServicePageContext(VideoService service)
		{
			_service = service;
			_categoryChoice = new Choice(this, "Video Service Category Choices");
			_sortOrderChoice = new Choice(this, "Video Service Sort Order Choices");
			// The handlers are attached before Options are assigned, so any selection change the
			// Choices raise from then on runs GetCurrentVideoList.
			_categoryChoice.ChosenChanged += SortOrderOrCategoryChoice_ChosenChanged;
			_sortOrderChoice.ChosenChanged += SortOrderOrCategoryChoice_ChosenChanged;
			_categoryChoice.Options = Service.Categories;
			_sortOrderChoice.Options = service.SortOrders;
		}
		#endregion

		#region Public Properties
		public Choice CategoryChoice
		{
			get { return _categoryChoice; }
		}

		public Object HideAnimation
		{
			get { return _hideAnimation; }
		}

		public Object HideNextCategoryAnimation
		{
			get { return _hideNextCategoryAnimation; }
			set { _hideNextCategoryAnimation = value; }
		}

		public Object HidePreviousCategoryAnimation
		{
			get { return _hidePreviousCategoryAnimation; }
			set { _hidePreviousCategoryAnimation = value; }
		}

		public Object HideNextSortOrderAnimation
		{
			get { return _hideNextSortOrderAnimation; }
			set { _hideNextSortOrderAnimation = value; }
		}

		public Object HidePreviousSortOrderAnimation
		{
			get { return _hidePreviousSortOrderAnimation; }
			set { _hidePreviousSortOrderAnimation = value; }
		}

		/// <summary>
		/// Private to code, but MarkupVisible so the page markup can bind to it.
		/// </summary>
		[MarkupVisible]
		private IList VideoLists
		{
			get { return _videoLists; }
		}

		public VideoService Service
		{
			get { return _service; }
		}

		public Object ShowAnimation
		{
			get { return _showAnimation; }
		}

		public Object ShowNextCategoryAnimation
		{
			get { return _showNextCategoryAnimation; }
			set { _showNextCategoryAnimation = value; }
		}

		public Object ShowPreviousCategoryAnimation
		{
			get { return _showPreviousCategoryAnimation; }
			set { _showPreviousCategoryAnimation = value; }
		}

		public Object ShowNextSortOrderAnimation
		{
			get { return _showNextSortOrderAnimation; }
			set { _showNextSortOrderAnimation = value; }
		}

		public Object ShowPreviousSortOrderAnimation
		{
			get { return _showPreviousSortOrderAnimation; }
			set { _showPreviousSortOrderAnimation = value; }
		}

		public Choice SortOrderChoice
		{
			get { return _sortOrderChoice; }
		}
		#endregion

		public VideoList Videos
		{
			get { return VideosKey[this]; }
			set { VideosKey[this] = value; }
		}
		private static readonly PropertyKey<VideoList> VideosKey = new PropertyKey<VideoList>("Videos", null);

		#region Private Methods
		private void GetCurrentVideoList()
		{
			// Does nothing until both Choices have a selection.
			if ((Service != null) && (CategoryChoice.Chosen != null) && (SortOrderChoice.Chosen != null))
			{
				// LTR - bottom
				if (_previousCategoryIndex < CategoryChoice.ChosenIndex)
				{
					_hideAnimation = HideNextCategoryAnimation;
					_showAnimation = ShowPreviousCategoryAnimation;
					_previousCategoryIndex = CategoryChoice.ChosenIndex;
				}

				// RTL - bottom
				else if (_previousCategoryIndex > CategoryChoice.ChosenIndex)
				{
					_hideAnimation = HidePreviousCategoryAnimation;
					_showAnimation = ShowNextCategoryAnimation;
					_previousCategoryIndex = CategoryChoice.ChosenIndex;
				}

				// LTR - top
				else if (_previousSortOrderIndex < SortOrderChoice.ChosenIndex)
				{
					_hideAnimation = HidePreviousSortOrderAnimation;
					_showAnimation = ShowNextSortOrderAnimation;
					_previousSortOrderIndex = SortOrderChoice.ChosenIndex;
				}

				// RTL - top
				else if (_previousSortOrderIndex > SortOrderChoice.ChosenIndex)
				{
					_hideAnimation = HideNextSortOrderAnimation;
					_showAnimation = ShowPreviousSortOrderAnimation;
					_previousSortOrderIndex = SortOrderChoice.ChosenIndex;
				}

				VideoServiceCategory category = (VideoServiceCategory)CategoryChoice.Chosen;
				VideoServiceSortOrder sortOrder = (VideoServiceSortOrder)SortOrderChoice.Chosen;
				
				// A search-only sort order does not apply to a regular category, so the service
				// default is used in its place.
				if (!category.IsSearch && sortOrder.IsSearchSortOrder)
				{
					sortOrder = Service.DefaultSortOrder;
				}

				VideoList videoList = Service.GetVideoList(category, sortOrder);

				// Did we find a cached list?
				if (Videos != videoList)
				{
					if (Videos != null)
					{
						// The list being left gets InterestIndex -1 and the new list gets 0.
						Videos.InterestIndex = -1;
					}

					// Each distinct list is added once, however often it is revisited.
					if (!VideoLists.Contains(videoList))
					{
						VideoLists.Add(videoList);
					}

					Videos = videoList;

					Videos.InterestIndex = 0;
				}
			}
		}

		public void ShowSearchPage()
		{
			Experience.History.Go("SearchPage", new Dictionary<string, object> { { "Context", new SearchPageContext(this) } });
		}
		#endregion

		#region Public Methods
		public void Search(string text)
		{
			Debug("Searching: {0}", text);

			// An empty or null query is ignored.
			if (!String.IsNullOrEmpty(text))
			{
				bool found = false;
				List<VideoServiceCategory> searchesToRemove = new List<VideoServiceCategory>();

				for (int index = 0; index < Service.Categories.Count; index++)
				{
					VideoServiceCategory category = Service.Categories[index];

					if (category.IsSearch)
					{
						// Search categories are matched by ID, which is the query text.
						if (category.ID == text)
						{
							// Moves the repeated search to the end of the categories.
							Service.Categories.Move(index, Service.Categories.Count - 1);
							CategoryChoice.Chosen = category;
							found = true;
							break;
						}
						else
						{
							searchesToRemove.Add(category);
						}
					}
				}

				if (!found)
				{
					// Removes the earliest search categories, in list order, until one slot is
					// left for the new one. With the setting at 5 and 6 searches present, 2 are
					// removed and 1 added, leaving 5.
					while (searchesToRemove.Count > (Experience.Settings.NumberOfRecentSearchesToDisplay - 1))
					{
						Service.Categories.Remove(searchesToRemove[0]);
						searchesToRemove.RemoveAt(0);
					}

					// The query text is the category's ID, and the label is shown with a "search:
					// " prefix.
					VideoServiceCategory searchCategory = new VideoServiceCategory(text, "search: " + text, true);
					Service.Categories.Add(searchCategory);
					CategoryChoice.Chosen = searchCategory;
				}

				// Make sure we're showing a search list rather than the "recent" search sort order
				for (int index = 0; index < Service.SortOrders.Count; index++)
				{
					if (Service.SortOrders[index].IsSearchSortOrder)
					{
						// Chooses the first sort order flagged as a search sort order.
						SortOrderChoice.ChosenIndex = index;
						break;
					}
				}
			}
		}
		#endregion
		#region Overrides
		protected override void OnPropertyChanged(string property)
		{
			base.OnPropertyChanged(property);
		}
		#endregion

		#region Event Handlers
		private void SortOrderOrCategoryChoice_ChosenChanged(object sender, EventArgs e)
		{
			GetCurrentVideoList();
		}
		#endregion

		#region Private Fields
		private readonly Choice _categoryChoice;

		private readonly Choice _sortOrderChoice;

		/// <summary>
		/// Starts at -1 so the first selection, even at index 0, counts as a forward move.
		/// </summary>
		private int _previousCategoryIndex = -1;

		private int _previousSortOrderIndex = -1;

		private VideoService _service;

		private object _showNextCategoryAnimation;

		private object _showPreviousCategoryAnimation;

		private object _hideNextCategoryAnimation;

		private object _hidePreviousCategoryAnimation;

		private object _showNextSortOrderAnimation;

		private object _showPreviousSortOrderAnimation;

		private object _hideNextSortOrderAnimation;

		private object _hidePreviousSortOrderAnimation;

		private object _hideAnimation;

		private object _showAnimation;

		/// <summary>
		/// Holds every VideoList shown on this page; GetCurrentVideoList adds each one only once.
		/// </summary>
		private readonly ListDataSet _videoLists = new ListDataSet(new List<VideoList>());
		#endregion
	}
}
