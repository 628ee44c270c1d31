/*
 * A Media Center page model lets the user pick a category and a sort order for a video service,
 * then fetches and shows the matching video list with animations that follow the direction of the
 * change. Assigning Service fills both Choice objects with the service's options. A ChosenChanged
 * event from either choice runs GetCurrentVideoList, which compares the new indices with the ones
 * it remembered, picks a hide/show animation pair, fetches the list and swaps Videos. Search opens
 * an on-screen keyboard; on submit, the text becomes a new category and an OnSearched notification
 * is fired after a short delay.
 */
using System;
using System.Collections.Generic;

using Dalrania;
using Dalrania.MediaCenter.UI;
using MacroTube.Model;
using Microsoft.MediaCenter.UI;

namespace MacroTube.View
{
    public class ServicePage : VirtualModelItem
    {
        // FIELDS

        private VideoService _service;

        private readonly Choice _categoryChoice;
        private EditableText _searchText;
        private readonly Choice _sortOrderChoice;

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
        /// Collects each distinct VideoList that has been shown, exposed to markup as
        /// RepeaterFudge; lists are added here but not removed.
        /// </summary>
        private readonly ListDataSet _repeaterFudge = new ListDataSet(new List<VideoList>());

        /// <summary>
        /// Starting at -1 makes the first real selection count as a forward jump, e.g. a first
        /// ChosenIndex of 0 gives -1 &lt; 0 and picks HideNextCategoryAnimation with
        /// ShowPreviousCategoryAnimation.
        /// </summary>
        int _previousCategoryIndex = -1;
        int _previousSortOrderIndex = -1;

        // CONSTRUCTORS

        public ServicePage()
        {
            _categoryChoice = new Choice(this, "Video Service Category Choices");
            _sortOrderChoice = new Choice(this, "Video Service Sort Order Choices");

            _categoryChoice.ChosenChanged += SortOrderOrCategoryChoice_ChosenChanged;
            _sortOrderChoice.ChosenChanged += SortOrderOrCategoryChoice_ChosenChanged;

            _searchText = new EditableText();
        }

        // PROPERTIES

        public Choice CategoryChoice
        {
            get { return _categoryChoice; }
        }

        /// <summary>
        /// Hide Animation
        /// </summary>
        public object HideAnimation
        {
            get { return _hideAnimation; }
        }

        public object HideNextCategoryAnimation
        {
            get { return _hideNextCategoryAnimation; }
            set { _hideNextCategoryAnimation = value; }
        }

        public object HidePreviousCategoryAnimation
        {
            get { return _hidePreviousCategoryAnimation; }
            set { _hidePreviousCategoryAnimation = value; }
        }

        public object HideNextSortOrderAnimation
        {
            get { return _hideNextSortOrderAnimation; }
            set { _hideNextSortOrderAnimation = value; }
        }

        public object HidePreviousSortOrderAnimation
        {
            get { return _hidePreviousSortOrderAnimation; }
            set { _hidePreviousSortOrderAnimation = value; }
        }

        /// <summary>
        /// The value is a constant false; the change notification raised under this name after a
        /// search is what markup can react to.
        /// </summary>
        [MarkupVisible]
        private bool OnSearched
        {
            get { return false; }
        }

        [MarkupVisible]
        private System.Collections.IList RepeaterFudge
        {
            get { return _repeaterFudge; }
        }

        public VideoService Service
        {
            get
            {
                return _service;
            }
            set
            {
                // Reassigning the same instance does nothing, so options are not reset and no
                // change is fired; a new value must be non-null because its Categories and
                // SortOrders are read at once.
                if (!ReferenceEquals(_service, value))
                {
                    _service = value;
                    _categoryChoice.Options = value.Categories;
                    _sortOrderChoice.Options = value.SortOrders;
                    FirePropertyChanged("Service");
                }
            }
        }
        private EditableText SearchText
        {
            get { return _searchText; }
        }

        /// <summary>
        /// Show Animation
        /// </summary>
        public object ShowAnimation
        {
            get { return _showAnimation; }
        }

        public object ShowNextCategoryAnimation
        {
            get { return _showNextCategoryAnimation; }
            set { _showNextCategoryAnimation = value; }
        }

        public object ShowPreviousCategoryAnimation
        {
            get { return _showPreviousCategoryAnimation; }
            set { _showPreviousCategoryAnimation = value; }
        }

        public object ShowNextSortOrderAnimation
        {
            get { return _showNextSortOrderAnimation; }
            set { _showNextSortOrderAnimation = value; }
        }

        public object ShowPreviousSortOrderAnimation
        {
            get { return _showPreviousSortOrderAnimation; }
            set { _showPreviousSortOrderAnimation = value; }
        }

        public Choice SortOrderChoice
        {
            get { return _sortOrderChoice; }
        }

        public VideoList Videos
        {
            // Stored through a PropertyKey whose default is null, so Videos is null until the
            // first list is fetched.
            get { return VideosKey[this]; }
            set { VideosKey[this] = value; }
        }
        private static readonly PropertyKey<VideoList> VideosKey = new PropertyKey<VideoList>("Videos", null);

        // METHODS

        private void GetCurrentVideoList()
        {
            // Nothing runs until a service is set and both choices have a selection.
            if (Service != null && CategoryChoice.Chosen != null && SortOrderChoice.Chosen != null)
            {
                // category jump
                if (_previousCategoryIndex < CategoryChoice.ChosenIndex)
                {
                    // Category changes are checked first; each branch records the new index so the
                    // next change compares against it.
                    _hideAnimation = HideNextCategoryAnimation;
                    _showAnimation = ShowPreviousCategoryAnimation;
                    _previousCategoryIndex = CategoryChoice.ChosenIndex;

                }
                else if (_previousCategoryIndex > CategoryChoice.ChosenIndex)
                {
                    _hideAnimation = HidePreviousCategoryAnimation;
                    _showAnimation = ShowNextCategoryAnimation;
                    _previousCategoryIndex = CategoryChoice.ChosenIndex;

                }

                // sort order jump
                else if (_previousSortOrderIndex < SortOrderChoice.ChosenIndex)
                {
                    // Sort-order branches are reached only when the category index equals the
                    // stored one; if neither index moved, the previous animation pair is kept.
                    _hideAnimation = HidePreviousSortOrderAnimation;
                    _showAnimation = ShowNextSortOrderAnimation;
                    _previousSortOrderIndex = SortOrderChoice.ChosenIndex;

                }
                else if (_previousSortOrderIndex > SortOrderChoice.ChosenIndex)
                {
                    _hideAnimation = HideNextSortOrderAnimation;
                    _showAnimation = ShowPreviousSortOrderAnimation;
                    _previousSortOrderIndex = SortOrderChoice.ChosenIndex;

                }

                // The list is fetched on every change, and the reference comparison below skips
                // the swap when the service returns the same list.
                VideoList newList = Service.GetVideoList((VideoServiceCategory)CategoryChoice.Chosen, (VideoServiceSortOrder)SortOrderChoice.Chosen);

                if (!ReferenceEquals(Videos, newList))
                {
                    if (Videos != null)
                    {
                        // Moving InterestIndex from -1 on the old list to 0 on the new one marks
                        // which list is now current.
                        Videos.InterestIndex = -1;
                    }
                    Videos = newList;
                    Videos.InterestIndex = 0;

                    // The Contains check keeps each list at most once in the repeater collection.
                    if (!RepeaterFudge.Contains(Videos))
                    {
                        RepeaterFudge.Add(newList);
                    }
                }
            }
        }

        public void Search()
        {
            // Each call builds a new keyboard context and attaches its own handler, bound to the
            // shared SearchText.
            OnScreenKeyboardContext searchContext = new OnScreenKeyboardContext();
            searchContext.Text = SearchText;
            searchContext.PropertyChanged += SearchContext_PropertyChanged;
            searchContext.Show();
        }

        private void SearchContext_PropertyChanged(IPropertyObject sender, string property)
        {
            switch (property)
            {
                case "OnSubmit":
                    // Empty or null submissions are ignored.
                    if (!String.IsNullOrEmpty(SearchText.Value))
                    {
                        Debug("SEARCH TEXT: {0}", SearchText.Value);
                        // The new category goes straight into the service's Categories collection,
                        // using the search text as its first argument and the text prefixed with
                        // "search: " as its second.
                        Service.Categories.Add(new VideoServiceCategory(SearchText.Value, "search: " + SearchText.Value, true));
                        // The notification is posted to the application thread with a 150 ms delay
                        // instead of being raised inside the keyboard callback.
                        Experience.ExecuteOnApplicationThread(() => { FirePropertyChanged("OnSearched"); }, TimeSpan.FromMilliseconds(150));
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds nothing to the base behaviour; it only forwards the call.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            base.OnPropertyChanged(property);
        }

        // EVENTS

        private void SortOrderOrCategoryChoice_ChosenChanged(object sender, EventArgs e)
        {
            // Both choices share this handler, so a change to either one runs the same fetch.
            GetCurrentVideoList();
        }
    }
}
