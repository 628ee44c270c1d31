/*
 * Stores a delegate for each property store under a named key, so an event's handlers live in the
 * store rather than in a field. The constructor rejects non-delegate types at runtime, because the
 * class constraint cannot express that rule.
 */
using System;
using Microsoft.MediaCenter.UI;

namespace Dalrania.MediaCenter.UI
{	public class EventKey<T> : PropertyKey<T>
		where T : class
	{	public EventKey(string name) : base(name, default(T), false)
		{	if(!typeof(Delegate).IsAssignableFrom(typeof(T)))
				throw new Exception("EventKey types must be delegates.");
		}
		
		public void Append(IPropertyStore provider, T handler)
		{	T @event = this[provider];
			if(@event != null)
			{	this[provider] = (T)(object)Delegate.Combine((Delegate)(object)@event, (Delegate)(object)handler);
			}
			else
			{	this[provider] = handler;
			}
		}
		
		/// <summary>
		/// DynamicInvoke checks the count and types of the arguments against T's signature only
		/// when the call is made.
		/// </summary>
		public void Fire(IPropertyStore provider, params object[] args)
		{	T @event = this[provider];
			if(@event != null)
			{	((Delegate)(object)@event).DynamicInvoke(args);
			}
		}
		
		public void Remove(IPropertyStore provider, T handler)
		{	T @event = this[provider];
			// Delegate.Remove yields null when the last handler is removed, so the store then
			// holds null and Fire does nothing.
			if(@event != null)
			{	this[provider] = (T)(object)Delegate.Remove((Delegate)(object)@event, (Delegate)(object)handler);
			}
		}
	}
}
