using System;
using Microsoft.MediaCenter.UI;
using System.Collections.Generic;
using Dalrania.Collections;
using Dalrania.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
	/// <summary>
	/// Represents an IList that represents a collection of one value at a time.
	/// </summary>
	public class SelectionList<T> : ListDataSet<T>, IValueRange
	{
		/// <summary>
		/// -1 means no selection. It is also the value after a clear.
		/// </summary>
		private static readonly PropertyKey<int> CurrentIndexKey = new PropertyKey<int>("CurrentIndex", -1);



	  /// <summary>
	  /// These handlers keep CurrentIndex inside the list bounds as items are added, removed or
	  /// replaced.
	  /// </summary>
	  public SelectionList()
		{
      this.InnerList.Cleared += new NotifyingListClearDelegate<T>(this.InnerList_Cleared);
      this.InnerList.Inserted += new NotifyingListInsertDelegate<T>(this.InnerList_Inserted);
      this.InnerList.Removed += new NotifyingListRemoveDelegate<T>(this.InnerList_Removed);
      this.InnerList.Set += new NotifyingListSetDelegate<T>(this.InnerList_Set);
		}

	  /// <summary>
	  /// Gets or sets the current value.
	  /// </summary>
	  public T Current
	  {
	    get
	    {
	      if (this.CurrentIndex == -1) return default(T);
	      return this[this.CurrentIndex];
	    }
	    set
	    {
	      // Null clears the selection. A non-null value must already be in the list. With
	      // duplicates, IndexOf picks the first match.
	      if (value == null)
	      {
	        this.CurrentIndex = -1;
	      }
	      else
	      {
	        int index = this.IndexOf(value);
	        if (index == -1)
	          throw new NotSupportedException("Can only set Current to items contained in the list.");
	        this.CurrentIndex = index;
	      }
	    }
	  }

	  /// <summary>
	  /// Gets or sets the current index.
	  /// </summary>
	  public int CurrentIndex
	  {
	    get { return SelectionList<T>.CurrentIndexKey[this]; }
	    set { SelectionList<T>.CurrentIndexKey[this] = value; }
	  }
   
	  /// <summary>
	  /// Current, HasPreviousValue and HasNextValue all derive from CurrentIndex, so each index
	  /// change re-announces them.
	  /// </summary>
	  protected override void OnPropertyChanged(string property)
	  {
	    base.OnPropertyChanged(property);

	    switch (property)
	    {
	      case "CurrentIndex":
	        this.FirePropertyChanged("Current");
	        this.FirePropertyChanged("HasPreviousValue");
	        this.FirePropertyChanged("HasNextValue");
	        break;
	    }
	  }

	  private void InnerList_Cleared(NotifyingList<T> list)
		{
      this.CurrentIndex = -1;
		}

    private void InnerList_Inserted(NotifyingList<T> list, int index, T item)
		{
      // The first item added to an empty list becomes current automatically. Later inserts leave
      // the index unchanged, so an insert at or before it changes Current.
      if (this.Count == 1)
		  {
		    this.CurrentIndex = 0;
		  }
		  else
		  {
		    if (index <= this.CurrentIndex)
		      this.FirePropertyChanged("Current");
		    this.FirePropertyChanged("HasPreviousValue");
		    this.FirePropertyChanged("HasNextValue");
		  }
		}

    private void InnerList_Removed(NotifyingList<T> list, int index, T item)
		{
      // Removing past the end clamps to the last item. Emptying the list gives Count-1 = -1, which
      // clears the selection. Otherwise a removal at or before the index changes Current.
      if (this.CurrentIndex > (this.Count - 1))
		  {
		    this.CurrentIndex = (this.Count - 1);
		  }
		  else
		  {
		    if (index <= this.CurrentIndex)
		      this.FirePropertyChanged("Current");
		    this.FirePropertyChanged("HasPreviousValue");
		    this.FirePropertyChanged("HasNextValue");
		  }
		}

    private void InnerList_Set(NotifyingList<T> list, int index, T oldValue, T newValue)
		{
      if (index == this.CurrentIndex)
        this.FirePropertyChanged("Current");
		}

    
	  public bool HasNextValue
	  {
	    // With no selection in a non-empty list this is true, so NextValue moves from -1 to 0.
	    get { return (this.CurrentIndex < this.Count - 1); }
	  }

	  public bool HasPreviousValue
	  {
	    get { return (this.CurrentIndex > 0); }
	  }

	  /// <summary>
	  /// Throws rather than wrapping at the end. Check HasNextValue first.
	  /// </summary>
	  public void NextValue()
	  {
	    if (!this.HasNextValue)
	      throw new Exception("No next value available.");

	    this.CurrentIndex++;
	  }

	  public void PreviousValue()
	  {
	    if (!this.HasPreviousValue)
	      throw new Exception("No previous value available.");

	    this.CurrentIndex--;
	  }



    #region IValueRange Members

	  object IValueRange.Value
	  {
	    get { return Current; }
	  }

		#endregion
	}
}
