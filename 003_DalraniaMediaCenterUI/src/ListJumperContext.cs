/*
 * Tracks a typed prefix and finds the first item in a bound list whose text starts with it,
 * publishing that item's position as JumpIndex. Each item's text comes from a named property read
 * by reflection, or from ToString when no name is set. Jump(string) stores the text and searches,
 * and a change notification for List or Text also starts a search. A timer clears the text once no
 * search has run for over five seconds.
 */
using Microsoft.MediaCenter.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Dalrania.MediaCenter.UI
{
    public class ListJumperContext : VirtualModelItem
    {
        private static readonly PropertyKey<string> ItemPropertyNameKey = new PropertyKey<string>("ItemPropertyName", defaultValue: null);
        /// <summary>
        /// -1 means no prefix is set; an empty prefix resets to this value.
        /// </summary>
        private static readonly PropertyKey<int> JumpIndexKey = new PropertyKey<int>("JumpIndex", defaultValue: -1);
        private static readonly PropertyKey<IList> ListKey = new PropertyKey<IList>("List", defaultValue: null);

        private EditableText _text;
        private Timer _timer;

        /// <summary>
        /// Updated on every search. MinValue makes any text count as idle if no search has run yet.
        /// </summary>
        private DateTime _lastActivity = DateTime.MinValue;

        public ListJumperContext()
        {
            _text = new EditableText(owner: this);
            _timer = new Timer(owner: this);
            _timer.Interval = 5000;
            _timer.Enabled = true;
            _timer.Tick += new EventHandler(Timer_Tick);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public string ItemPropertyName
        {
            get
            {
                return ItemPropertyNameKey[this];
            }
            set
            {
                // An empty name is stored as null, so ResolveValue falls back to ToString instead
                // of looking up a property named "".
                if (value == string.Empty)
                {
                    value = null;
                }

                ItemPropertyNameKey[this] = value;
            }
        }

        public int JumpIndex
        {
            get
            {
                return JumpIndexKey[this];
            }
            set
            {
                JumpIndexKey[this] = value;
            }
        }

        public IList List
        {
            get
            {
                return ListKey[this];
            }
            set
            {
                ListKey[this] = value;
            }
        }

        public EditableText Text
        {
            get
            {
                return _text;
            }
        }

        /// <summary>
        /// A null item, a missing property or a null property value all yield "", which can never
        /// start with a non-empty prefix, so such items are skipped.
        /// </summary>
        private string ResolveValue(object item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            if (ItemPropertyName != null)
            {
                // The property is looked up on each item's own runtime type, so items of different
                // types in one list resolve independently.
                PropertyInfo property = item.GetType().GetProperty(ItemPropertyName);

                if (property != null)
                {
                    object value = property.GetValue(item, null);

                    if (value != null)
                    {
                        return value.ToString();
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return item.ToString();
            }
        }

        private void Jump()
        {
            _lastActivity = DateTime.Now;

            if (string.IsNullOrEmpty(Text.Value))
            {
                JumpIndex = -1;
                return;
            }

            if (List == null)
            {
                return;
            }

            Debug("Jumping: \"{0}\"", Text.Value);

            int best = -1;

            // Linear scan where the first match wins. For example, with "Apple", "Banana",
            // "Blueberry" and text "b", the case-insensitive test stops at index 1.
            for (int i = 0; i < List.Count; i++)
            {
                string val = ResolveValue(List[i]);

                if (val.StartsWith(Text.Value, StringComparison.CurrentCultureIgnoreCase))
                {
                    best = i;
                    break;
                }
            }

            // With no match, the previous JumpIndex is kept, yet the notification below still
            // fires.
            if (best != -1)
            {
                JumpIndex = best;
            }

            FirePropertyChanged("JumpIndex");
            Debug("Best Index: {0}", best);
        }

        public void Jump(string value)
        {
            Text.Value = value;
            Jump();
        }

        protected override void OnPropertyChanged(string property)
        {
            base.OnPropertyChanged(property);

            switch (property)
            {
                case "Comparer":
                case "List":
                case "Text":
                    Jump();
                    break;

                case "JumpIndex":

                    Debug("Should jump to index {0}.", JumpIndex);
                    break;
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Clears only when the last search is more than five seconds old. With a five-second
            // tick, text can therefore remain for up to about ten seconds.
            if (!string.IsNullOrEmpty(Text.Value)
                && _lastActivity < DateTime.Now.Subtract(TimeSpan.FromSeconds(5))
            )
            {
                Text.Value = "";
            }
        }
    }
}
