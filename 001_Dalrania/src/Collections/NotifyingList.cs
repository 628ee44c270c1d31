/*
 * A list that accepts only values of type T and raises before and after events for every insert,
 * remove, set and clear made through List or the generic interface members. Each notification goes
 * out twice: first to the handlers typed with T, then to the untyped handlers registered through
 * INotifyingList. Inserts, removes and clears finish with a Resized event that carries the new
 * count. Reads such as IndexOf, Contains, CopyTo and enumeration use InnerList directly, so they
 * raise nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Dalrania.Collections
{
	public class NotifyingList<T> : CollectionBase, INotifyingList<T>
	{
		/// <summary>
		/// These hold the handlers attached through the public typed events. Each stays null until
		/// a handler is added, which is why every raise checks for null first.
		/// </summary>
		private NotifyingListClearDelegate<T> _cleared = null;
		private NotifyingListInsertDelegate<T> _inserting = null;
		private NotifyingListInsertDelegate<T> _inserted = null;
		private NotifyingListRemoveDelegate<T> _removing = null;
		private NotifyingListRemoveDelegate<T> _removed = null;
		private NotifyingListResizedDelegate<T> _resized = null;
		private NotifyingListSetDelegate<T> _setting = null;
		private NotifyingListSetDelegate<T> _set = null;

		/// <summary>
		/// These hold the handlers attached through the INotifyingList events. They are kept apart
		/// from the typed ones and are passed the raw object values.
		/// </summary>
		private NotifyingListClearDelegate _clearedG = null;
		private NotifyingListInsertDelegate _insertingG = null;
		private NotifyingListInsertDelegate _insertedG = null;
		private NotifyingListRemoveDelegate _removingG = null;
		private NotifyingListRemoveDelegate _removedG = null;
		private NotifyingListResizedDelegate _resizedG = null;
		private NotifyingListSetDelegate _settingG = null;
		private NotifyingListSetDelegate _setG = null;

		/// <summary>
		/// Adding and removing a handler locks the list instance, so two threads subscribing at
		/// once cannot overwrite each other's combined delegate.
		/// </summary>
		public event NotifyingListClearDelegate<T> Cleared
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _cleared += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _cleared -= value; }
		}
		public event NotifyingListInsertDelegate<T> Inserting
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _inserting += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _inserting -= value; }
		}
		public event NotifyingListInsertDelegate<T> Inserted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _inserted += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _inserted -= value; }
		}
		public event NotifyingListRemoveDelegate<T> Removing
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _removing += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _removing -= value; }
		}
		public event NotifyingListRemoveDelegate<T> Removed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _removed += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _removed -= value; }
		}
		public event NotifyingListResizedDelegate<T> Resized
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _resized += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _resized -= value; }
		}
		public event NotifyingListSetDelegate<T> Setting
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _setting += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _setting -= value; }
		}
		public event NotifyingListSetDelegate<T> Set
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _set += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _set -= value; }
		}

		event NotifyingListClearDelegate INotifyingList.Cleared
		{
			add { _clearedG += value; }
			remove { _clearedG -= value; }
		}
		event NotifyingListInsertDelegate INotifyingList.Inserting
		{
			add { _insertingG += value; }
			remove { _insertingG -= value; }
		}
		event NotifyingListInsertDelegate INotifyingList.Inserted
		{
			add { _insertedG += value; }
			remove { _insertedG -= value; }
		}
		event NotifyingListRemoveDelegate INotifyingList.Removing
		{
			add { _removingG += value; }
			remove { _removingG -= value; }
		}
		event NotifyingListRemoveDelegate INotifyingList.Removed
		{
			add { _removedG += value; }
			remove { _removedG -= value; }
		}
		event NotifyingListResizedDelegate INotifyingList.Resized
		{
			add { _resizedG += value; }
			remove { _resizedG -= value; }
		}
		event NotifyingListSetDelegate INotifyingList.Setting
		{
			add { _settingG += value; }
			remove { _settingG -= value; }
		}
		event NotifyingListSetDelegate INotifyingList.Set
		{
			add { _setG += value; }
			remove { _setG -= value; }
		}

		public NotifyingList(int capacity)
			:
			base(capacity) { }
		public NotifyingList()
			:
			base() { }

		/// <summary>
		/// Binary search over the stored items. The result is meaningful only if the list is
		/// already sorted by the same comparer, and a miss gives a negative number, the bitwise
		/// complement of the insertion point.
		/// </summary>
		public int Seek(object value, IComparer comparer)
		{
			return InnerList.BinarySearch(value, comparer);
		}

		/// <summary>
		/// This runs before inserts, sets and removals by value, and it is what lets the (T) casts
		/// in the hooks below succeed. A null value fails the is test, so null is refused even when
		/// T is a reference type.
		/// </summary>
		protected override void OnValidate(object value)
		{
			if (!(value is T))
				throw new Exception("List can only contain items of type: " + typeof(T).FullName);
		}

		/// <summary>
		/// This is raised before any item is removed, so handlers still see the old contents.
		/// </summary>
		protected override void OnClear()
		{
			if (_cleared != null)
				_cleared(this);
			if (_clearedG != null)
				_clearedG(this);
		}
		protected override void OnClearComplete()
		{
			base.OnClearComplete();

			// Resized comes after the items are removed, so it reports zero, as insert and remove
			// report the size after the change.
			OnResized();
		}

		/// <summary>
		/// This fires before the item is stored, so an exception thrown by a handler here stops the
		/// insertion.
		/// </summary>
		protected override void OnInsert(int index, object value)
		{
			if (_inserting != null)
				_inserting(this, index, (T)value);
			if (_insertingG != null)
				_insertingG(this, index, value);
		}
		protected override void OnInsertComplete(int index, object value)
		{
			if (_inserted != null)
				_inserted(this, index, (T)value);
			if (_insertedG != null)
				_insertedG(this, index, value);

			// Worked example: with three items, inserting one raises Inserted and then Resized
			// with 4.
			OnResized();
		}

		protected override void OnRemove(int index, object value)
		{
			if (_removing != null)
				_removing(this, index, (T)value);
			if (_removingG != null)
				_removingG(this, index, value);
		}
		protected override void OnRemoveComplete(int index, object value)
		{
			if (_removed != null)
				_removed(this, index, (T)value);
			if (_removedG != null)
				_removedG(this, index, value);

			OnResized();
		}

		/// <summary>
		/// Count is read when this runs, after the change, so it gives the new size. A subclass may
		/// override this to change the resize notice.
		/// </summary>
		protected virtual void OnResized()
		{
			if (_resized != null)
				_resized(this, this.Count);
			if (_resizedG != null)
				_resizedG(this, this.Count);
		}

		/// <summary>
		/// A set does not change the count, so neither set hook is followed by Resized.
		/// </summary>
		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (_setting != null)
				_setting(this, index, (T)oldValue, (T)newValue);
			if (_settingG != null)
				_settingG(this, index, oldValue, newValue);
		}
		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			if (_set != null)
				_set(this, index, (T)oldValue, (T)newValue);
			if (_setG != null)
				_setG(this, index, oldValue, newValue);
		}

		#region Generic Implementation

		// IList<T>

		int IList<T>.IndexOf(T item)
		{
			// IndexOf and Contains compare items through InnerList and raise no events.
			return InnerList.IndexOf(item);
		}
		void IList<T>.Insert(int index, T item)
		{
			// This goes through List rather than InnerList so that validation and the insert
			// events run.
			List.Insert(index, item);
		}
		void IList<T>.RemoveAt(int index)
		{
			RemoveAt(index);
		}
		T IList<T>.this[int index]
		{
			get { return (T)List[index]; }
			set { List[index] = value; }
		}

		// ICollection<T>

		void ICollection<T>.Add(T item)
		{
			List.Add(item);
		}
		void ICollection<T>.Clear()
		{
			List.Clear();
		}
		bool ICollection<T>.Contains(T item)
		{
			return InnerList.Contains(item);
		}
		void ICollection<T>.CopyTo(T[] array, int arrayIndex)
		{
			InnerList.CopyTo(array, arrayIndex);
		}
		int ICollection<T>.Count
		{
			get { return InnerList.Count; }
		}
		bool ICollection<T>.IsReadOnly
		{
			get { return InnerList.IsReadOnly; }
		}
		/// <summary>
		/// Contains is checked first, so a missing item returns false without reaching List.Remove
		/// or raising Removing.
		/// </summary>
		bool ICollection<T>.Remove(T item)
		{
			if (InnerList.Contains(item))
			{
				List.Remove(item);
				return true;
			}
			return false;
		}

		// IEnumerable<T>

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			// Each stored item is cast to T only as it is yielded; the contents were validated
			// when they were added.
			foreach (object item in InnerList)
				yield return (T)item;
		}

		// IEnumerable

		IEnumerator IEnumerable.GetEnumerator()
		{
			// This returns the inner list's own enumerator, which yields untyped objects.
			return InnerList.GetEnumerator();
		}

		#endregion
	}
}
