/*
 * Holds one video-service category. The name is stored as Description, and the ID and search flag
 * are set once through static property keys in the constructor. They are exposed read-only
 * afterwards.
 */
using Microsoft.Win32;

using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;

using Dalrania;
using Dalrania.MediaCenter.UI;

namespace MacroTube.Model
{
    public class VideoServiceCategory : VirtualModelItem
    {
        private static readonly PropertyKey<string> IDKey = new PropertyKey<string>("ID", null);
        private static readonly PropertyKey<bool> IsSearchKey = new PropertyKey<bool>("IsSearch", false);

        public VideoServiceCategory(string id, string name, bool isSearch)
        {
            this.Description = name;
            IDKey[this] = id;
            IsSearchKey[this] = isSearch;
        }

        /// <summary>
        /// Shorthand for a category that is not the search category.
        /// </summary>
        public VideoServiceCategory(string id, string name)
            : this(id, name, false) { }

        public string ID
        {
            get { return IDKey[this]; }
        }

        public bool IsSearch
        {
            get { return IsSearchKey[this]; }
        }
    }
}
