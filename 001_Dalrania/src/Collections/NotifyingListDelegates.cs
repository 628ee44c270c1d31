/*
 * Typed handler signatures for notifying-list events; all take the concrete NotifyingList<T>
 * except the resize handler, which takes INotifyingList<T>.
 */
namespace Dalrania.Collections
{
	public delegate void NotifyingListClearDelegate<T>(NotifyingList<T> list);
	public delegate void NotifyingListInsertDelegate<T>(NotifyingList<T> list, int index, T item);
	public delegate void NotifyingListRemoveDelegate<T>(NotifyingList<T> list, int index, T item);
	public delegate void NotifyingListResizedDelegate<T>(INotifyingList<T> list, int count);
	public delegate void NotifyingListSetDelegate<T>(NotifyingList<T> list, int index, T oldValue, T newValue);
}
