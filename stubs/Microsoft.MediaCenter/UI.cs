// Stand-in for Windows Media Center's add-in API (Microsoft.MediaCenter.UI), which only exists
// inside Media Center. It holds just the members the project calls, written from its callers, and
// renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.MediaCenter.UI
{
    public delegate void PropertyChangedEventHandler(IPropertyObject sender, string property);
    public delegate void DeferredHandler(object args);
    public delegate void ItemCountHandler(VirtualList list);

    public interface IPropertyObject
    {
        event PropertyChangedEventHandler PropertyChanged;
    }

    public interface IModelItemOwner
    {
    }

    public interface IModelItem : IPropertyObject
    {
        string Description { get; set; }
    }

    public interface ICommand : IModelItem
    {
        bool Available { get; set; }
        void Invoke();
        event EventHandler Invoked;
    }

    public interface IValueRange : IPropertyObject
    {
        object Value { get; }
        bool HasNextValue { get; }
        bool HasPreviousValue { get; }
        void NextValue();
        void PreviousValue();
    }

    /// <summary>Marks members that markup may reach although they are not public.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class MarkupVisibleAttribute : Attribute
    {
    }

    public class ModelItem : IModelItem, IModelItemOwner, IDisposable
    {
        private string _description;
        public ModelItem() : this(null, null) { }
        public ModelItem(IModelItemOwner owner) : this(owner, null) { }
        public ModelItem(IModelItemOwner owner, string description)
        {
            Owner = owner;
            _description = description;
        }
        public IModelItemOwner Owner { get; private set; }
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description == value) return;
                _description = value;
                FirePropertyChanged("Description");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void FirePropertyChanged(string property)
        {
            OnPropertyChanged(property);
        }
        protected virtual void OnPropertyChanged(string property)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, property);
        }
        /// <summary>
        /// Keeps this item's target property equal to the source's property: copied now and on
        /// each change the source reports.
        /// </summary>
        protected void BindFromSource(IPropertyObject source, string sourceProperty, string targetProperty)
        {
            PropertyInfo from = source.GetType().GetProperty(sourceProperty, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            PropertyInfo to = GetType().GetProperty(targetProperty, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            PropertyChangedEventHandler copy = delegate(IPropertyObject sender, string property)
            {
                if (property == sourceProperty) to.SetValue(this, from.GetValue(source, null), null);
            };
            source.PropertyChanged += copy;
            copy(source, sourceProperty);
        }
        public void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>A new command is unavailable until made so: History's ConfirmBack relies on it.</summary>
    public class Command : ModelItem, ICommand
    {
        private bool _available;
        public Command() : this(null) { }
        public Command(IModelItemOwner owner) : this(owner, null, null) { }
        public Command(IModelItemOwner owner, string description, EventHandler invokedHandler)
            : base(owner, description)
        {
            if (invokedHandler != null) Invoked += invokedHandler;
        }
        public bool Available
        {
            get { return _available; }
            set
            {
                if (_available == value) return;
                _available = value;
                FirePropertyChanged("Available");
            }
        }
        public event EventHandler Invoked;
        public void Invoke()
        {
            OnInvoked();
        }
        protected virtual void OnInvoked()
        {
            EventHandler handler = Invoked;
            if (handler != null) handler(this, EventArgs.Empty);
            FirePropertyChanged("Invoked");
        }
    }

    public class Choice : ModelItem
    {
        private IList _options;
        private int _chosenIndex = -1;
        public Choice() : this(null, null) { }
        public Choice(IModelItemOwner owner, string description) : base(owner, description) { }
        /// <summary>Setting the options chooses the first one, or none for an empty list.</summary>
        public IList Options
        {
            get { return _options; }
            set
            {
                _options = value;
                FirePropertyChanged("Options");
                ChosenIndex = (value != null && value.Count > 0) ? 0 : -1;
            }
        }
        public object Chosen
        {
            get { return (_options != null && _chosenIndex >= 0 && _chosenIndex < _options.Count) ? _options[_chosenIndex] : null; }
            set
            {
                int index = _options == null ? -1 : _options.IndexOf(value);
                if (index < 0) throw new ArgumentException("Chosen must be one of the options.");
                ChosenIndex = index;
            }
        }
        public int ChosenIndex
        {
            get { return _chosenIndex; }
            set
            {
                if (_chosenIndex == value) return;
                _chosenIndex = value;
                FirePropertyChanged("ChosenIndex");
                FirePropertyChanged("Chosen");
                EventHandler handler = ChosenChanged;
                if (handler != null) handler(this, EventArgs.Empty);
            }
        }
        public event EventHandler ChosenChanged;
    }

    public class EditableText : ModelItem
    {
        private string _value = "";
        public EditableText() : this(null) { }
        public EditableText(IModelItemOwner owner) : base(owner, null) { }
        public string Value
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                _value = value;
                FirePropertyChanged("Value");
            }
        }
        public event EventHandler Submitted;
        public void Submit()
        {
            EventHandler handler = Submitted;
            if (handler != null) handler(this, EventArgs.Empty);
            FirePropertyChanged("Submitted");
        }
    }

    /// <summary>A list that reports its changes; the items live in Source.</summary>
    public class ListDataSet : ModelItem, IList
    {
        private IList _source;
        public ListDataSet() : this(new ArrayList()) { }
        public ListDataSet(IList source) : this(null, source) { }
        public ListDataSet(IModelItemOwner owner, IList source) : base(owner, null) { _source = source; }
        public IList Source
        {
            get { return _source; }
            set
            {
                if (_source == value) return;
                _source = value;
                FirePropertyChanged("Source");
                FirePropertyChanged("Count");
            }
        }
        public object this[int index]
        {
            get { return _source[index]; }
            set { _source[index] = value; FirePropertyChanged("Item"); }
        }
        public int Count { get { return _source.Count; } }
        public bool IsReadOnly { get { return _source.IsReadOnly; } }
        public bool IsFixedSize { get { return _source.IsFixedSize; } }
        public object SyncRoot { get { return _source.SyncRoot; } }
        public bool IsSynchronized { get { return _source.IsSynchronized; } }
        public int Add(object value)
        {
            int index = _source.Add(value);
            FirePropertyChanged("Count");
            return index;
        }
        public void Insert(int index, object value)
        {
            _source.Insert(index, value);
            FirePropertyChanged("Count");
        }
        public void Remove(object value)
        {
            _source.Remove(value);
            FirePropertyChanged("Count");
        }
        public void RemoveAt(int index)
        {
            _source.RemoveAt(index);
            FirePropertyChanged("Count");
        }
        public void Clear()
        {
            _source.Clear();
            FirePropertyChanged("Count");
        }
        public bool Contains(object value) { return _source.Contains(value); }
        public int IndexOf(object value) { return _source.IndexOf(value); }
        public void CopyTo(Array array, int index) { _source.CopyTo(array, index); }
        public IEnumerator GetEnumerator() { return _source.GetEnumerator(); }
        public void Move(int oldIndex, int newIndex)
        {
            object item = _source[oldIndex];
            _source.RemoveAt(oldIndex);
            _source.Insert(newIndex, item);
            FirePropertyChanged("Item");
        }
        public void Sort()
        {
            Sort(Comparer.Default);
        }
        /// <summary>Reorders the items in place, through the source's own setter.</summary>
        public void Sort(IComparer comparer)
        {
            object[] items = new object[_source.Count];
            _source.CopyTo(items, 0);
            Array.Sort(items, comparer);
            for (int i = 0; i < items.Length; i++)
                if (!Equals(_source[i], items[i])) _source[i] = items[i];
            FirePropertyChanged("Item");
        }
    }

    public class ArrayListDataSet : ListDataSet
    {
        public ArrayListDataSet() : base(new ArrayList()) { }
        public ArrayListDataSet(IModelItemOwner owner) : base(owner, new ArrayList()) { }
    }

    public class VirtualList : ListDataSet
    {
        public VirtualList(ItemCountHandler countHandler) : base(new ArrayList())
        {
            CountHandler = countHandler;
        }
        public ItemCountHandler CountHandler { get; private set; }
    }

    public class PropertySet : ModelItem
    {
        private readonly Hashtable _entries = new Hashtable();
        public IDictionary Entries { get { return _entries; } }
        public object this[object key]
        {
            get { return _entries[key]; }
            set { _entries[key] = value; FirePropertyChanged("Entries"); }
        }
    }

    /// <summary>Raises Tick on the application thread every Interval milliseconds while Enabled.</summary>
    public class Timer : ModelItem
    {
        private bool _enabled;
        private int _generation;
        public Timer(IModelItemOwner owner) : base(owner, null) { }
        public int Interval { get; set; }
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (value) Schedule(++_generation);
            }
        }
        public event EventHandler Tick;
        private void Schedule(int generation)
        {
            Application.DeferredInvoke(delegate
            {
                if (!_enabled || generation != _generation) return;
                EventHandler handler = Tick;
                if (handler != null) handler(this, EventArgs.Empty);
                Schedule(generation);
            }, TimeSpan.FromMilliseconds(Interval));
        }
    }

    public class Image
    {
        public Image(string source) { Source = source; }
        public string Source { get; private set; }
        public override string ToString() { return Source; }
    }

    public struct Color
    {
        public Color(int alpha, int red, int green, int blue)
            : this()
        {
            A = (byte)alpha; R = (byte)red; G = (byte)green; B = (byte)blue;
        }
        public byte A { get; private set; }
        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }
        public static Color Black { get { return new Color(255, 0, 0, 0); } }
        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    public struct Size
    {
        public Size(int width, int height) : this() { Width = width; Height = height; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public static readonly Size Zero = new Size(0, 0);
    }

    public struct Inset
    {
        public Inset(int left, int top, int right, int bottom) : this() { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public static readonly Inset Zero = new Inset(0, 0, 0, 0);
    }

    /// <summary>What loading a markup file gives. Markup is not read: images resolve by name.</summary>
    public class McmlLoadResult
    {
        public McmlLoadResult(string uri) { Uri = uri; }
        public string Uri { get; private set; }
        public Image GetImage(string name) { return new Image(Uri + "#" + name); }
    }
}
