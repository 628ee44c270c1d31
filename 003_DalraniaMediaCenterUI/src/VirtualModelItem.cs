/*
 * Base model item that gives subclasses a property store. The IPropertyStore indexer keeps values
 * in a dictionary that is created on the first defined write and dropped when emptied; it returns
 * Undefined for keys never set and treats a write of Undefined as a delete. The class also
 * provides debug helpers, compiled in only for DEBUG builds, which write to the debug output and
 * keep the latest entries in a shared list. It also offers a way to raise a property change later
 * on the application thread.
 */
namespace Dalrania.MediaCenter.UI
{
  using System.Diagnostics;
  using Microsoft.MediaCenter.UI;
  using System;
  using System.Collections.Generic;
  using System.Text;

  /// <summary>
  /// A generic ModelItem with a built-in PropertyStore and a set of basic properties.
  /// </summary>
  /// <remarks>
  /// Created on Tuesday, March 6, 2006 
  /// </remarks>
  public class VirtualModelItem : ModelItem, IPropertyStore
  {
    /// <remarks>
    /// Created on Tuesday, March 6, 2006
    /// </remarks>
    public VirtualModelItem(IModelItemOwner owner, string description)
      : base(owner, description)
    {
    }

    /// <remarks>
    /// Created on Tuesday, March 6, 2006
    /// </remarks>
    public VirtualModelItem(IModelItemOwner owner)
      : this(owner, "")
    {
    }

    /// <remarks>
    /// Created on Tuesday, March 6, 2006
    /// </remarks>
    public VirtualModelItem()
      : this(null, "")
    {
    }

    #region StandardMethods
    /// <remarks>
    /// Created on Tuesday, March 6, 2006 
    /// </remarks>
    protected void AsyncFirePropertyChanged(string property)
    {
      // Defers the change through Experience.ExecuteOnApplicationThread with a 1 ms delay instead
      // of firing it inline; the delegate captures the property name.
      Experience.ExecuteOnApplicationThread(
        delegate()
        {
          FirePropertyChanged(property);
        }, TimeSpan.FromMilliseconds(1));
    }

    /// <summary>
    /// Because of Conditional("DEBUG"), calls to this method and to every overload below are
    /// dropped from builds without the DEBUG symbol, including their argument evaluation.
    /// </summary>
    [Conditional("DEBUG")]
    public static void Debug(object source, string message)
    {
      System.Diagnostics.Debug.WriteLine(source + "\r\n    " + message + "\r\n");
      System.Diagnostics.Debug.Flush();
      if (_debugItems != null)
      {
        _debugItems.Add(source + "\r\n    " + message);
        // Keeps only the latest 20 entries by removing the oldest from the front; e.g. adding the
        // 21st message removes the first.
        while (_debugItems.Count > 20)
          _debugItems.RemoveAt(0);
      }
    }

    [Conditional("DEBUG")]
    public static void Debug(object source, string message, Exception ex)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append(message);
      sb.Append("\r\n");
      // Walks the InnerException chain, appending each message and stack trace, with a separator
      // before every inner exception.
      while (ex != null)
      {
        sb.Append(ex.Message);
        sb.Append("\r\n");
        sb.Append(ex.StackTrace);
        sb.Append("\r\n");
        ex = ex.InnerException;
        if (ex != null)
        {
          sb.Append("---- Inner Exception ----\r\n");
        }
      }
      Debug(source, sb.ToString());
    }

    [Conditional("DEBUG")]
    public void Debug(string message)
    {
      Debug(this, message);
    }

    [Conditional("DEBUG")]
    public void Debug(string message, Exception ex)
    {
      Debug(this, message, ex);
    }

    [Conditional("DEBUG")]
    public void Debug(string format, params object[] data)
    {
      Debug(this, string.Format(format, data));
    }

    /// <summary>
    /// A single string argument binds here rather than to the params overload, and it is formatted
    /// the same way.
    /// </summary>
    [Conditional("DEBUG")]
    public void Debug(string format, string data)
    {
      Debug(this, string.Format(format, data));
    }

    [Conditional("DEBUG")]
    public void Debug(object item)
    {
      if (item != null)
      {
        Debug(this, item.ToString());
      }
      else
      {
        Debug(this, "null");
      }
    }

    /// <summary>
    /// Created eagerly; the provider below recreates the list if the field is ever null.
    /// </summary>
    static ListDataSet<string> _debugItems = new ListDataSet<string>();

    internal static ListDataSet<string> DebugItemsProvider
    {
      get
      {
        if (_debugItems == null)
        {
          _debugItems = new ListDataSet<string>();
        }
        return _debugItems;
      }
    }
    #endregion

    #region Overrides
    /// <remarks>
    /// Created on Tuesday, March 6, 2006 
    /// </remarks>
    protected override void OnPropertyChanged(string property)
    {
      base.OnPropertyChanged(property);
    }
    #endregion

    #region IPropertyStore interfaces
    /// <summary>
    /// Sentinel for "no value": the getter returns it for absent keys, and the setter treats it as
    /// a delete.
    /// </summary>
    internal static readonly object Undefined = new object();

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
        // E.g. setting key A to 5 creates {A: 5}. Setting A to Undefined then removes A, leaves
        // the dictionary empty and resets the field to null, so a later read of A returns
        // Undefined.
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
    #endregion

    #region Properties
    /// <summary>
    /// Null whenever no key holds a defined value.
    /// </summary>
    Dictionary<object, object> _propertyStore;
    #endregion
  }
}
