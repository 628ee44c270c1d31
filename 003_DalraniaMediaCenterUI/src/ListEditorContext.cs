/*
 * Models an editable list for Media Center markup. It wraps an IList, tracks a focused index, and
 * offers bounds-checked move and remove operations that raise property change notifications so
 * bound views refresh. Moving focus through Index or a removal updates the refocus index and then
 * invokes the refocus command, while setting RefocusIndex alone only notifies. If the wrapped list
 * reports property changes, its Count change is relayed as this object's Count. CanEdit follows
 * whether an edit command is assigned.
 */
namespace Dalrania.MediaCenter.UI
{
    using Microsoft.MediaCenter.UI;
    using System;
    using System.Collections;
    
    
    public class ListEditorContext : VirtualModelItem
    {
        
        private IList _items;
        
        private ITransformer _labelTransformer;
        
        private int _index;
        
        private ICommand _refocusCommand;
        
        /// <summary>
        /// Translate and EditCommand live in PropertyKey slots instead of fields, with defaults of
        /// false and null.
        /// </summary>
        private static readonly PropertyKey<bool> TranslateKey = new PropertyKey<bool>("Translate", false);
        
        private static readonly PropertyKey<ICommand> EditCommandKey = new PropertyKey<ICommand>("EditCommand", null);
        
        public ListEditorContext()
        : 
                base((IModelItemOwner)null, "")
        {
            // The refocus command is created with this object as its owner. It is invoked after
            // every focus change made through Index or Remove.
            this._refocusCommand = new Command(this);
            this._labelTransformer = new LabelTransformer();
        }
        
        public bool CanEdit
        {
            get
            {
                return !(this.EditCommand == null);
            }
        }
        
        public object Current
        {
            get
            {
                // There is no bounds check here, so this relies on Index lying inside Items.
                return this.Items[this.Index];
            }
        }
        
        public int Count
        {
            get
            {
                return this.Items.Count;
            }
        }
        
        public ICommand EditCommand
        {
            get
            {
                return EditCommandKey[this];
            }
            set
            {
                EditCommandKey[this] = value;
            }
        }
        
        public int Index
        {
            get
            {
                return this.RefocusIndex;
            }
            set
            {
                // An unchanged value returns early, so the refocus command does not run again.
                if (this.RefocusIndex == value)
                {
                    return;
                }
                this.RefocusIndex = value;
                // The command runs only after the new index is stored, so it sees the updated
                // value.
                this.RefocusCommand.Invoke();
            }
        }
        
        public IList Items
        {
            get
            {
                return this._items;
            }
            set
            {
                if (this._items == value)
                {
                    return;
                }
                // The handler is detached from the old list first, so a replaced list can no
                // longer push Count changes into this object.
                IPropertyObject propertyObj = this.Items as IPropertyObject;
                if (propertyObj != null)
                {
                    propertyObj.PropertyChanged -= new PropertyChangedEventHandler(this.Items_PropertyChanged);
                }
                this._items = value;
                propertyObj = value as IPropertyObject;
                if (propertyObj != null)
                {
                    propertyObj.PropertyChanged += new PropertyChangedEventHandler(this.Items_PropertyChanged);
                }
                this.FirePropertyChanged("Items");
                this.FirePropertyChanged("Count");
                // Index is announced even though it is not reset, so the old focus value carries
                // over to the new list.
                this.FirePropertyChanged("Index");
            }
        }

        public ITransformer LabelTransformer
        {
            get
            {
                return this._labelTransformer;
            }
            set
            {
                if (this._labelTransformer == value)
                {
                    return;
                }
                this._labelTransformer = value;
                this.FirePropertyChanged("LabelTransformer");
            }
        }
        
        /// <summary>
        /// These members are internal but marked MarkupVisible, so markup can drive focus without
        /// exposing it on the public API.
        /// </summary>
        [MarkupVisible]
        internal ICommand RefocusCommand
        {
            get
            {
                return this._refocusCommand;
            }
        }
        
        [MarkupVisible]
        internal int RefocusIndex
        {
            get
            {
                return this._index;
            }
            set
            {
                // An equal value raises no Index notification.
                if (this._index == value)
                {
                    return;
                }
                this._index = value;
                this.FirePropertyChanged("Index");
            }
        }
        
        public bool Translate
        {
            get
            {
                return TranslateKey[this];
            }
            set
            {
                TranslateKey[this] = value;
            }
        }
        
        public bool CanMoveDown(int index)
        {
            // Uses Count - 1 as the last valid index. With 3 items, index 1 gives true and index 2
            // gives false. On an empty list the limit is -1, so any non-negative index gives
            // false.
            return (index < (this.Items.Count - 1));
        }
        
        public bool CanMoveUp(int index)
        {
            return (index > 0);
        }
        
        public bool CanRemove(int index)
        {
            // Requires at least two items, so the final remaining item can never be removed.
            return ((index >= 0) 
                        && ((index < this.Items.Count) && (this.Items.Count > 1)));
        }
        
        public void MoveDown(int index)
        {
            if (this.CanMoveDown(index))
            {
                // Only the item order changes. The focused index stays where it is, so focus now
                // points at whichever item moved into that slot.
                ListDataSet<object>.Move(this.Items, index, index + 1);
                this.FirePropertyChanged("Items");
            }
        }
        
        public void MoveUp(int index)
        {
            if (this.CanMoveUp(index))
            {
                ListDataSet<object>.Move(this.Items, index, index - 1);
                this.FirePropertyChanged("Items");
            }
        }
        
        protected override void OnPropertyChanged(string property)
        {
            base.OnPropertyChanged(property);
            // EditCommand is the only change that triggers a CanEdit notification, because CanEdit
            // is derived solely from it.
            if (property != null)
            {
                if (property == "EditCommand")
                {
                    this.FirePropertyChanged("CanEdit");
                    return;
                }
                return;
            }
        }
        
        /// <summary>
        /// Lets callers force bound views to re-read Items after editing the list directly.
        /// </summary>
        public void RefreshItems()
        {
            this.FirePropertyChanged("Items");
        }
        
        public void Remove(int index)
        {
            if (this.CanRemove(index))
            {
                // CanRemove keeps at least one item, so Count is at least 1 here and the refocus
                // index never goes below 0. If focus is past the new end, it moves to the new
                // last item: with 3 items and focus at 2, removing any leaves Count 2 and focus at
                // 1. Otherwise the index stays.
                this.Items.RemoveAt(index);
                this.FirePropertyChanged("Items");
                if (this.Index >= this.Items.Count)
                {
                    this.RefocusIndex = this.Items.Count - 1;
                    this.RefocusCommand.Invoke();
                }
            }
        }
        
        private void Items_PropertyChanged(IPropertyObject sender, string property)
        {
            if (property != null)
            {
                // Only Count is forwarded, so other property changes on the list reach no one
                // through this object.
                if (property == "Count")
                {
                    this.FirePropertyChanged("Count");
                    return;
                }
                return;
            }
        }
    }
}
