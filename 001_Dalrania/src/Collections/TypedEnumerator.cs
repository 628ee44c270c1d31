/*
 * Exposes a non-generic IEnumerator as IEnumerator<T> by forwarding each call to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Dalrania.Collections
{
	public class TypedEnumerator<T> : IEnumerator<T>
	{
		readonly IEnumerator Source;

		public TypedEnumerator(IEnumerator source)
		{
			Source = source;
		}

		/// <summary>
		/// The cast throws when an element is not a T, such as null when T is a value type.
		/// </summary>
		public T Current { get { return (T)Source.Current; } }
		public void Dispose() { if (Source is IDisposable) ((IDisposable)Source).Dispose(); }
		object IEnumerator.Current { get { return Source.Current; } }
		public bool MoveNext() { return Source.MoveNext(); }
		public void Reset() { Source.Reset(); }
	}
}
