/*
 * A Command that also acts as an IPropertyStore, so PropertyKey-backed properties can be kept on a
 * command the same way as on VirtualModelItem. Its store is a dictionary created only when a
 * defined value is first written, with the shared Undefined sentinel standing for an absent key.
 */
namespace Dalrania.MediaCenter.UI
{
  using Microsoft.MediaCenter.UI;
  using System;
  using System.Collections.Generic;

  /// <example><![CDATA[<blendscript:VirtualCommand Owner="{SharedResource Response=FromHost, Key=ContextWidget}" Text="My English Text" />]]></example>
  /// <remarks>
  /// Created on Tuesday, March 6, 2007 
  /// </remarks>
  public class VirtualCommand : Command, IPropertyStore
  {
    /// <summary>
    /// Every constructor chains to the last one, filling in an empty description and a null
    /// handler.
    /// </summary>
    public VirtualCommand()
      : this(null)
    {
    }

    public VirtualCommand(IModelItemOwner owner)
      : this(owner, "", null)
    {
    }

    public VirtualCommand(IModelItemOwner owner, EventHandler invokedHandler)
      : this(owner, "", invokedHandler)
    {
    }

    public VirtualCommand(IModelItemOwner owner, string description, EventHandler invokedHandler)
      : base(owner, description, invokedHandler)
    {
    }

    /// <summary>
    /// This is the same object as VirtualModelItem.Undefined, so both kinds of store agree on the
    /// absent marker.
    /// </summary>
    internal static readonly object Undefined = VirtualModelItem.Undefined;
    Dictionary<object, object> _propertyStore;

    object IPropertyStore.this[object key]
    {
      get
      {
        if (_propertyStore == null)
          return Undefined;

        return _propertyStore.ContainsKey(key) ? _propertyStore[key] : Undefined;
      }
      set
      {
        // Writing Undefined deletes the key. The dictionary is never created just to delete, and
        // it is dropped again once its last key is removed.
        bool isDefined = !Equals(value, Undefined);

        if (_propertyStore == null)
        {
          if (isDefined)
            _propertyStore = new Dictionary<object, object>();
          else
            return;
        }
        if (!isDefined)
        {
          if (_propertyStore.Remove(key))
          {
            if (_propertyStore.Count == 0)
            {
              _propertyStore = null;
            }
          }
        }
        else
          _propertyStore[key] = value;
      }
    }

    void IPropertyStore.FirePropertyChanged(string property)
    {
      FirePropertyChanged(property);
    }
  }
}
