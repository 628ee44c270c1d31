/*
 * Declares a list that raises events around its changes: clearing, inserting, removing, resizing
 * and setting items, with paired names before and after each change. The non-generic interface
 * passes items as object. The typed interface below redeclares every event with new, so an
 * implementer supplies both sets, and a handler on one set is not attached to the other.
 */
using System.Collections;
using System.Collections.Generic;

namespace Dalrania.Collections
{
	public delegate void NotifyingListClearDelegate(INotifyingList list);
	public delegate void NotifyingListInsertDelegate(INotifyingList list, int index, object item);
	public delegate void NotifyingListRemoveDelegate(INotifyingList list, int index, object item);
	public delegate void NotifyingListResizedDelegate(INotifyingList list, int count);
	public delegate void NotifyingListSetDelegate(INotifyingList list, int index, object oldValue, object newValue);

	public interface INotifyingList : IList
	{
		event NotifyingListClearDelegate Cleared;
		event NotifyingListInsertDelegate Inserting;
		event NotifyingListInsertDelegate Inserted;
		event NotifyingListRemoveDelegate Removing;
		event NotifyingListRemoveDelegate Removed;
		event NotifyingListResizedDelegate Resized;
		event NotifyingListSetDelegate Setting;
		event NotifyingListSetDelegate Set;
	}
}
namespace Dalrania.Collections
{
	/// <summary>
	/// The typed face of a notifying list: its events hand over items as T.
	/// </summary>
	public interface INotifyingList<T> : IList<T>, INotifyingList
	{
		/// <summary>
		/// Typed handlers receive the concrete NotifyingList&lt;T&gt; rather than this interface,
		/// so raising them needs an instance of that class.
		/// </summary>
		new event NotifyingListClearDelegate<T> Cleared;
		new event NotifyingListInsertDelegate<T> Inserting;
		new event NotifyingListInsertDelegate<T> Inserted;
		new event NotifyingListRemoveDelegate<T> Removing;
		new event NotifyingListRemoveDelegate<T> Removed;
		new event NotifyingListResizedDelegate<T> Resized;
		new event NotifyingListSetDelegate<T> Setting;
		new event NotifyingListSetDelegate<T> Set;
	}
}
