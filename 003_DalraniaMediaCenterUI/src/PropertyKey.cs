using System;
using Microsoft.MediaCenter.UI;
using Dalrania.Collections;
using Dalrania.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
	/// <summary>
	/// PropertyKeys are similar to Indices, except instead of identifying item using an integer, they are identified by Keys.
	/// </summary>
	/// <typeparam name="T">The type of object being stored under this Key.</typeparam>
	public class PropertyKey<T>
	{
    /// <summary>
    /// The name of the property.
    /// </summary>
    public readonly string Name;

    /// <summary>
    /// The default value for the property.
    /// </summary>
    public readonly T DefaultValue;

    /// <summary>
    /// If true, the FirePropertyChanged (within the IPropertyStore) method will be fired when this Property changes.
    /// </summary>
    public readonly bool FiresPropertyChanged;

    public static readonly object Undefined = VirtualModelItem.Undefined;

    /// <summary>
    /// The shorter constructors default firePropertyChanged to true. The one-argument form uses
    /// default(T).
    /// </summary>
    public PropertyKey(string name, T defaultValue, bool firePropertyChanged)
    {
      this.Name = name;
      this.DefaultValue = defaultValue;
      FiresPropertyChanged = firePropertyChanged;
    }

    public PropertyKey(string name, T defaultValue)
      : this(name, defaultValue, true)
    {
    }

    public PropertyKey(string name)
      : this(name, default(T), true)
    {
    }

    /// <summary>
    /// The store holds Undefined for any property at its default, and the getter maps that back to
    /// DefaultValue.
    /// </summary>
    public T this[IPropertyStore provider]
    {
      get
      {
        object stored = provider[this];
        // A stored value of another type makes the cast throw InvalidCastException.
        return (stored == PropertyKey<T>.Undefined ? this.DefaultValue : (T)stored);
      }
      set
      {
        object stored = provider[this];
        // Setting the default removes the stored value instead of storing it. No event fires if it
        // was already unset.
        if (object.Equals(value, this.DefaultValue))
        {
          if (stored == PropertyKey<T>.Undefined)
          {
            return;
          }
          provider[this] = PropertyKey<T>.Undefined;
          this.OnChanged(provider);
        }
        else
        {
          // An equal value is a no-op and fires nothing. Comparison uses object.Equals on boxed
          // values.
          if (object.Equals(value, stored))
          {
            return;
          }
          provider[this] = value;
          this.OnChanged(provider);
        }
      }
    }

    private void OnChanged(IPropertyStore provider)
    {
      // With FiresPropertyChanged false, the store still changes silently.
      if (FiresPropertyChanged) provider.FirePropertyChanged(this.Name);
    }
	}
}
