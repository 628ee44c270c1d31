/*
 * Holds one arbitrary object in a property store, so assigning a different Value raises a change
 * notification named "Value", and assigning an equal one raises nothing.
 */
using Microsoft.MediaCenter.UI;
using Dalrania.Collections;
using Dalrania.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
  public class BindableWrapper : VirtualModelItem
  {
    private static readonly PropertyKey<object> ValueKey = new PropertyKey<object>("Value");

    public object Value
    {
      get { return BindableWrapper.ValueKey[this]; }
      set { BindableWrapper.ValueKey[this] = value; }
    }
  }
}
