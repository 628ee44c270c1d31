/*
 * Holds one sort order offered by a video service. The name goes into Description, and the ID plus
 * two flags are set once in the constructor through static property keys. The flags mark whether
 * this is the default order and whether it applies to search.
 */
using Microsoft.Win32;

using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;

using Dalrania;
using Dalrania.MediaCenter.UI;

namespace MacroTube.Model
{
    public class VideoServiceSortOrder : VirtualModelItem
    {
        private static readonly PropertyKey<string> IDKey = new PropertyKey<string>("ID", null);
        private static readonly PropertyKey<bool> IsDefaultSortOrderKey = new PropertyKey<bool>("IsDefaultSortOrder", false);
        private static readonly PropertyKey<bool> IsSearchSortOrderKey = new PropertyKey<bool>("IsSearchSortOrder", false);

        /// <summary>
        /// Both flags are stored exactly as passed; nothing here stops several sort orders from all
        /// claiming to be the default.
        /// </summary>
        public VideoServiceSortOrder(string id, string name, bool isDefaultSortOrder, bool isSearchSortOrder)
        {
            this.Description = name;

            IDKey[this] = id;
            IsDefaultSortOrderKey[this] = isDefaultSortOrder;
            IsSearchSortOrderKey[this] = isSearchSortOrder;
        }

        public string ID
        {
            get { return IDKey[this]; }
        }

        public bool IsDefaultSortOrder
        {
            get { return IsDefaultSortOrderKey[this]; }
        }

        public bool IsSearchSortOrder
        {
            get { return IsSearchSortOrderKey[this]; }
        }
    }
}
