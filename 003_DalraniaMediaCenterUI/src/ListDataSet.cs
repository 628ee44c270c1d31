namespace Dalrania.MediaCenter.UI
{
  using Dalrania.Collections;
  using Microsoft.MediaCenter.UI;
  using System;
  using System.Collections;
  using System.Collections.Generic;

  /// <summary>
  /// A generic, native list - simple replacement for the default .NET-List.
  /// Compatible with Media Center (copy constructor etc.).
  /// </summary>
  /// <typeparam name="T"></typeparam>
  /// <example><![CDATA[<UseableMapping Key="MyDataSource" Type="Dalrania.MediaCenter.UI.ListDataSet,StdAssembly:Dalrania.MediaCenter.UI, Version=1.4.0" TypeArguments="string" />]]></example>
  /// <remarks>
  /// Created on Tuesday, March 6, 2007 
  /// </remarks>
  public class ListDataSet<T> : ListDataSet, IPropertyStore, INotifyingList<T>
  {
    /// <summary>
    /// InnerList is assigned as Source in the constructor, and OnPropertyChanged throws if Source
    /// is ever changed to anything else.
    /// </summary>
    protected readonly NotifyingList<T> InnerList;

    #region Properties
    private IComparer _orderBy = null;
    private PropertyStore _propertyStore = null;
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor with defined capicity
    /// </summary>
    /// <param name="capacity">Defines capacity</param>
    /// <remarks>
    /// Created on Tuesday, March 6, 2007 
    /// </remarks>
    public ListDataSet(int capacity)
    {
      InnerList = new NotifyingList<T>(capacity);
      // Makes InnerList the storage for the base list, so its events fire for changes made through
      // this set.
      Source = InnerList;
    }

    /// <remarks>
    /// Created on Tuesday, March 6, 2007 
    /// </remarks>
    public ListDataSet()
      : this(0)
    {
    }

    /// <summary>
    /// Copy-Constructor
    /// </summary>
    /// <param name="items">Takes values from this ICollection</param>
    /// <remarks>
    /// Created on Tuesday, March 6, 2007 
    /// </remarks>
    public ListDataSet(ICollection<T> items)
      : this(items.Count)
    {
      // Capacity comes from items.Count. Items are added through Add, and OrderBy is still null
      // here, so the source order is kept.
      AddRange(items);
    }
    #endregion

    /// <summary>
    /// Gets or sets the item at the index.
    /// </summary>
    /// <exception cref="Exception">Attempt to set an item when <c>OrderBy</c> is non-null.</exception>
    public new T this[int index]
    {
      get
      {
        return (T)base[index];
      }
      set
      {
        // Assigning by index is refused while ordered because it could break the sort order.
        if (OrderBy != null)
          throw new Exception("Items cannot be set when OrderBy is non-null.");
        base[index] = value;
      }
    }

    /// <summary>
    /// Gets or sets the comparer by which the list should be automatically ordered when new values are added.
    /// </summary>
    /// <value>An <see cref="IComparer"/> used to order the list.</value>
    public IComparer OrderBy
    {
      get
      {
        return _orderBy;
      }
      set
      {
        // Compared by reference, so assigning the same comparer again does nothing. A new comparer
        // sorts the existing items once. Setting null keeps the current order and stops further
        // sorting.
        if (_orderBy != value)
        {
          _orderBy = value;

          if (_orderBy != null)
          {
            Sort(_orderBy);
          }

          FirePropertyChanged("OrderBy");
        }
      }
    }

    /// <summary>
    /// Adds the specified object to the list
    /// </summary>
    /// <param name="item">the Object to be added to the list</param>
    /// <returns>An <see cref="System.Int32"/> value indicating the index at which the object was inserted.</returns>
    public int Add(object item)
    {
      if (OrderBy != null)
      {
        // A negative result is turned into an insertion index with ~, so -3 becomes 2. A
        // non-negative result is used as it is.
        int index = InnerList.Seek(item, OrderBy);
        if (index < 0)
          index = ~index;

        // Uses base.Insert because this class's Insert throws while OrderBy is set.
        base.Insert(index, item);
        return index;
      }
      else
      {
        return base.Add(item);
      }
    }

    /// <summary>
    /// Copies the elements of the specified enumerable to the end of the list.
    /// </summary>
    /// <param name="range">enumerable Values to append to the list</param>
    /// <remarks>
    /// Created on Tuesday, March 6, 2007 
    /// </remarks>
    public void AddRange(IEnumerable range)
    {
      // Each element is cast to T, so an element of another type throws an InvalidCastException.
      // Each element goes through Add, so ordering is kept one item at a time.
      foreach (T item in range)
      {
        Add(item);
      }
    }


    /// <summary>
    /// Returns true if item is in list
    /// <seealso cref="ListDataSet.Contains(object)" />
    /// </summary>
    /// <param name="comparer">Comparer to use</param>
    /// <param name="item">Object to search for</param>
    /// <returns>true if the item is contained in the true, otherwise false</returns>
    /// <remarks>
    /// Created on Tuesday, March 6, 2007 
    /// </remarks>
    public bool Contains(IComparer comparer, T item)
    {
      // Linear scan that stops at the first item the comparer reports as equal.
      foreach (T value in this)
      {
        if (comparer.Compare(value, item) == 0)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Returns first item of ListDataSet that check successful, or the default value if no item
    /// matches.
    /// </summary>
    /// <remarks>
    /// Created on Tuesday, March 6, 2007 
    /// </remarks>
    public T Find(Predicate<T> predicate)
    {
      foreach (T item in this)
      {
        if (predicate(item))
          return item;
      }
      // Returning default(T) when nothing matches cannot be told apart from a matching item that
      // equals default(T).
      return default(T);
    }

    /// <summary>
    /// Inserts the object into the list at the specified index.
    /// </summary>
    /// <param name="index">The index at which <c>obj</c> should be inserted.</param>
    /// <param name="item">An <see cref="System.Object"/> to insert into the list.</param>
    public new void Insert(int index, object item)
    {
      // Positional inserts are refused while ordered. Add places items by OrderBy instead.
      if (OrderBy != null)
        throw new Exception("Items cannot be inserted when OrderBy is non-null. Use Add() instead.");

      base.Insert(index, item);
    }

    /// <summary>
    /// Moves the element at the <c>oldIndex</c> to the <c>newIndex</c> in the list.
    /// </summary>
    /// <param name="oldIndex">The starting index of the object to be moved.</param>
    /// <param name="newIndex">The ending index of the object to be moved.</param>
    public new void Move(int oldIndex, int newIndex)
    {
      if (OrderBy != null)
        throw new Exception("Items cannot be moved when OrderBy is non-null.");

      base.Move(oldIndex, newIndex);
    }

    /// <summary>
    /// Moves an element within a specified IList from <c>fromIndex</c> to <c>toIndex</c>.
    /// </summary>
    /// <param name="list">The specified list.</param>
    /// <param name="fromIndex">The starting index of the object to be moved.</param>
    /// <param name="toIndex">The ending index object to be moved.</param>
    public static void Move(IList list, int fromIndex, int toIndex)
    {
      // For an ordinary IList, toIndex counts after the removal. Moving from 0 to 2 in [a,b,c]
      // gives [b,c,a].
      if (fromIndex == toIndex)
        return;

      ListDataSet dataSet = list as ListDataSet;
      if (dataSet != null)
      {
        dataSet.Move(fromIndex, toIndex);
      }
      else
      {
        object obj = list[fromIndex];
        list.RemoveAt(fromIndex);
        list.Insert(toIndex, obj);
      }
    }

    #region Overrides
    /// <summary>
    /// Called when [property changed].
    /// </summary>
    /// <param name="property">The property.</param>
    /// <exception cref="Exception">Source cannnot be assigned to.</exception>
    protected override void OnPropertyChanged(string property)
    {
      switch (property)
      {
        case "Source":
          // Source must stay InnerList. Any other value throws after the assignment has already
          // happened.
          if (Source != InnerList)
            throw new Exception("Source cannot be assigned to.");
          break;
      }

      base.OnPropertyChanged(property);
    }
    #endregion

    /// <summary>
    /// Removes the specified element if it's present in list
    /// </summary>
    /// <param name="item">Item to be removed</param>
    /// <returns>true if sucessfully otherwise false</returns>
    /// <remarks>
    /// Created on Tuesday, March 6, 2007 
    /// </remarks>
    public bool RemoveIfPresent(T item)
    {
      // Removes only the first occurrence. Returns false when the item is absent.
      int index = IndexOf(item);
      if (index != -1)
      {
        RemoveAt(index);
        return true;
      }

      return false;
    }

    #region INotifyingList Interfaces
    /// <summary>
    /// Typed event subscriptions are attached directly to InnerList.
    /// </summary>
    public event NotifyingListClearDelegate<T> Cleared
    {
      add
      {
        InnerList.Cleared += value;
      }
      remove
      {
        InnerList.Cleared -= value;
      }
    }
    public event NotifyingListInsertDelegate<T> Inserting
    {
      add
      {
        InnerList.Inserting += value;
      }
      remove
      {
        InnerList.Inserting -= value;
      }
    }
    public event NotifyingListInsertDelegate<T> Inserted
    {
      add
      {
        InnerList.Inserted += value;
      }
      remove
      {
        InnerList.Inserted -= value;
      }
    }
    public event NotifyingListRemoveDelegate<T> Removing
    {
      add
      {
        InnerList.Removing += value;
      }
      remove
      {
        InnerList.Removing -= value;
      }
    }
    public event NotifyingListRemoveDelegate<T> Removed
    {
      add
      {
        InnerList.Removed += value;
      }
      remove
      {
        InnerList.Removed -= value;
      }
    }
    public event NotifyingListResizedDelegate<T> Resized
    {
      add
      {
        InnerList.Resized += value;
      }
      remove
      {
        InnerList.Resized -= value;
      }
    }
    public event NotifyingListSetDelegate<T> Setting
    {
      add
      {
        InnerList.Setting += value;
      }
      remove
      {
        InnerList.Setting -= value;
      }
    }
    public event NotifyingListSetDelegate<T> Set
    {
      add
      {
        InnerList.Set += value;
      }
      remove
      {
        InnerList.Set -= value;
      }
    }

    /// <summary>
    /// The untyped interface events are forwarded to the same inner list.
    /// </summary>
    event NotifyingListClearDelegate INotifyingList.Cleared
    {
      add
      {
        ((INotifyingList)InnerList).Cleared += value;
      }
      remove
      {
        ((INotifyingList)InnerList).Cleared -= value;
      }
    }
    event NotifyingListInsertDelegate INotifyingList.Inserting
    {
      add
      {
        ((INotifyingList)InnerList).Inserting += value;
      }
      remove
      {
        ((INotifyingList)InnerList).Inserting -= value;
      }
    }
    event NotifyingListInsertDelegate INotifyingList.Inserted
    {
      add
      {
        ((INotifyingList)InnerList).Inserted += value;
      }
      remove
      {
        ((INotifyingList)InnerList).Inserted -= value;
      }
    }
    event NotifyingListRemoveDelegate INotifyingList.Removing
    {
      add
      {
        ((INotifyingList)InnerList).Removing += value;
      }
      remove
      {
        ((INotifyingList)InnerList).Removing -= value;
      }
    }
    event NotifyingListRemoveDelegate INotifyingList.Removed
    {
      add
      {
        ((INotifyingList)InnerList).Removed += value;
      }
      remove
      {
        ((INotifyingList)InnerList).Removed -= value;
      }
    }
    event NotifyingListResizedDelegate INotifyingList.Resized
    {
      add
      {
        ((INotifyingList)InnerList).Resized += value;
      }
      remove
      {
        ((INotifyingList)InnerList).Resized -= value;
      }
    }
    event NotifyingListSetDelegate INotifyingList.Setting
    {
      add
      {
        ((INotifyingList)InnerList).Setting += value;
      }
      remove
      {
        ((INotifyingList)InnerList).Setting -= value;
      }
    }
    event NotifyingListSetDelegate INotifyingList.Set
    {
      add
      {
        ((INotifyingList)InnerList).Set += value;
      }
      remove
      {
        ((INotifyingList)InnerList).Set -= value;
      }
    }
    #endregion

    #region IList<T> Interfaces
    int IList<T>.IndexOf(T item)
    {
      return IndexOf(item);
    }

    void IList<T>.Insert(int index, T item)
    {
      Insert(index, item);
    }

    void IList<T>.RemoveAt(int index)
    {
      base.RemoveAt(index);
    }

    T IList<T>.this[int index]
    {
      get
      {
        return this[index];
      }
      set
      {
        this[index] = value;
      }
    }

    void ICollection<T>.Add(T item)
    {
      Add(item);
    }

    void ICollection<T>.Clear()
    {
      Clear();
    }

    bool ICollection<T>.Contains(T item)
    {
      return Contains(item);
    }

    void ICollection<T>.CopyTo(T[] array, int arrayIndex)
    {
      CopyTo(array, arrayIndex);
    }

    int ICollection<T>.Count
    {
      get
      {
        return base.Count;
      }
    }

    bool ICollection<T>.IsReadOnly
    {
      get
      {
        return IsReadOnly;
      }
    }

    bool ICollection<T>.Remove(T item)
    {
      // Returns whether the item was present before the removal.
      bool contains = Contains(item);
      if (contains)
      {
        Remove(item);
      }
      return contains;
    }

    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
      // Wraps the untyped enumerator of InnerList so it yields items as T.
      return new TypedEnumerator<T>(InnerList.GetEnumerator());
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
    #endregion

    #region IPropertyStore Members
    object IPropertyStore.this[object key]
    {
      get
      {
        // The store is created on first access, even a read, and is bound to FirePropertyChanged.
        // Unlike VirtualModelItem, it is never discarded afterwards.
        if (_propertyStore == null)
          _propertyStore = new PropertyStore(FirePropertyChanged);

        return _propertyStore[key];
      }
      set
      {
        if (_propertyStore == null)
          _propertyStore = new PropertyStore(FirePropertyChanged);

        _propertyStore[key] = value;
      }
    }

    void IPropertyStore.FirePropertyChanged(string property)
    {
      FirePropertyChanged(property);
    }
    #endregion
  }
}
