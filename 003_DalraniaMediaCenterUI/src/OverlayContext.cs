/*
 * Model for one overlay in the current experience's overlay list, where OverlayList.Push inserts
 * at index 0. Depth is the index, and IsActive means the index is 0. Show marks the overlay
 * visible, holds the experience busy and pushes it when idle. Hide marks it invisible and removes
 * it from the list half a second later on the application thread. While listed, it follows list
 * resizes to raise Depth and IsActive again. OnShow and OnHide are the notification names fired
 * after those steps.
 */
using System;
using Microsoft.MediaCenter.UI;
using System.Collections.Generic;
using Dalrania.Collections;
using Dalrania.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
	public class OverlayContext : VirtualModelItem
	{
		public OverlayContext()
		{
			// Subscribed from construction, before the context is in any list.
			Experience.Current.Overlays.Resized += Experience_Overlays_Resized;
		}

		public OverlayContext(string childUI) : this(childUI, null) { }

		public OverlayContext(string childUI, string caption) : this()
		{
			Caption = caption;
			ChildUI = new LibraryUI(childUI);
		}

		private static readonly PropertyKey<string> CaptionKey = new PropertyKey<string>("Caption", null);

		public string Caption
		{
			get { return CaptionKey[this]; }
			set { CaptionKey[this] = value; }
		}

		private static readonly PropertyKey<LibraryUI> ChildUIKey = new PropertyKey<LibraryUI>("ChildUI", null);

		public LibraryUI ChildUI
		{
			get { return ChildUIKey[this]; }
			set { ChildUIKey[this] = value; }
		}

		public float Depth
		{
			get { return Experience.Current.Overlays.IndexOf(this); }
		}

		private static readonly PropertyKey<bool> HideOnBackKey = new PropertyKey<bool>("HideOnBack", false);

		public bool HideOnBack
		{
			get { return HideOnBackKey[this]; }
			set { HideOnBackKey[this] = value; }
		}

		public bool IsActive
		{
			get { return Depth == 0; }
		}

		[MarkupVisible]
		internal bool OnHide
		{
			get { return Visible; }
		}

		[MarkupVisible]
		internal bool OnShow
		{
			get { return !Visible; }
		}

		private static readonly PropertyKey<bool> VisibleKey = new PropertyKey<bool>("Visible", true);
		
		[MarkupVisible]
		internal bool Visible
		{
			get { return VisibleKey[this]; }
			set { VisibleKey[this] = value; }
		}

		public virtual void Hide()
		{
			Visible = false;

			// When only one overlay is listed, the pending flag is cleared at once instead of
			// after the delayed removal.
			if (Experience.Current.Overlays.Count == 1) Experience.Current.Overlays.HasPendingOverlays = false;

			// Removal waits 500 ms, and during that time the overlay is invisible but still
			// counted in the list.
			Experience.ExecuteOnApplicationThread(delegate {
					Experience.Current.Overlays.Remove(this);
					// Out of the list, it no longer follows the list's size; Show listens again.
					Experience.Current.Overlays.Resized -= Experience_Overlays_Resized;
					FirePropertyChanged("OnHide");
				}, TimeSpan.FromMilliseconds(500)
			);
		}

		public virtual void Show()
		{
			Visible = true;
			// Removing the handler before adding it keeps a second Show from subscribing twice.
			Experience.Current.Overlays.Resized -= Experience_Overlays_Resized;
			Experience.Current.Overlays.Resized += Experience_Overlays_Resized;
			// The busy count is raised now and released in the finally block, so it drops even if
			// pushing throws.
			Experience.Current.PushBusy();
			Experience.Current.ExecuteOnIdle(delegate {
					try
					{
						Experience.Current.PushOverlay(this);
						FirePropertyChanged("OnShow");
					}
					finally
					{
						Experience.Current.PopBusy();
					}
				}
			);
		}

		private void Experience_Overlays_Resized(INotifyingList<OverlayContext> list, int count)
		{
			// Any change in list size can shift this overlay's index, so both index-based
			// properties are raised.
			FirePropertyChanged("Depth");
			FirePropertyChanged("IsActive");
		}
	}
}
