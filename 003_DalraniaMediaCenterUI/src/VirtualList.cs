/*
 * Adds a typed indexer and bulk add to the base virtual list. It also implements IPropertyStore
 * with a store created on first access, which raises changes through the list itself.
 */
namespace Dalrania.MediaCenter.UI {
	using System.Collections;
	using Microsoft.MediaCenter.UI;

	public class VirtualList<T> : VirtualList, IPropertyStore {
		private PropertyStore _propertyStore = null;

		public VirtualList(ItemCountHandler countHandler) : base(countHandler) { }

		public VirtualList() : this(null) { }

		object IPropertyStore.this[object key] {
			get {
				if (_propertyStore == null) _propertyStore = new PropertyStore(new FirePropertyChangedDelegate(base.FirePropertyChanged));
				return _propertyStore[key];
			}
			set {
				if (_propertyStore == null) _propertyStore = new PropertyStore(new FirePropertyChangedDelegate(base.FirePropertyChanged));
				_propertyStore[key] = value;
			}
		}

		void IPropertyStore.FirePropertyChanged(string property) {
			base.FirePropertyChanged(property);
		}

		public T this[int index] {
			get {
				return (T)base[index];
			}
			set {
				base[index] = value;
			}
		}

		public void AddRange(IEnumerable range) {
			// Each item is cast to T as it is enumerated, so a mismatched element throws after
			// earlier items were already added.
			foreach (T item in range) {
				base.Add(item);
			}
		}

	}

}
