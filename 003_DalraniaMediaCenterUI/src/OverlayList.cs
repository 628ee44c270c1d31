/*
 * List of overlay contexts. Pushing inserts at the front, so index 0 holds the most recent
 * overlay. Pop asks that front overlay to hide itself instead of removing it directly.
 * HasPendingOverlays becomes true on every push, and only code in this assembly can clear it.
 */
using Microsoft.MediaCenter.UI;
using Dalrania.Collections;
using Dalrania.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
  public class OverlayList : ListDataSet<OverlayContext>
  {
    private static readonly PropertyKey<bool> HasPendingOverlaysKey =
      new PropertyKey<bool>("HasPendingOverlays", false);
    private readonly Experience _experience;
    
    public OverlayList(Experience experience)
    {
      _experience = experience;
    }

    public bool HasPendingOverlays
    {
      get { return OverlayList.HasPendingOverlaysKey[this]; }
      internal set { OverlayList.HasPendingOverlaysKey[this] = value; }
    }

    public void Push(string childUI)
    {
      this.Push(childUI, null);
    }

    public void PushUnframed(string uiName)
    {
      this.Push(new UnframedOverlayContext(uiName));
    }

    public void Push(string childUI, string caption)
    {
      this.Push(new OverlayContext(childUI, caption));
    }

    public void Push(OverlayContext context)
    {
      this.HasPendingOverlays = true;
      this.Insert(0, context);
    }

    public void Pop()
    {
      // Pop on an empty list does nothing. Removal happens later, through the overlay's Hide.
      if (this.Count > 0)
      {
        this[0].Hide();
      }
    }
  }
}
