/*
 * Drives page navigation for a Media Center experience through a private
 * HistoryOrientedPageSession subclass. Pages are resolved through the experience's library and
 * receive the experience as a property. They load at once or on an idle callback, depending on
 * whether this is the first navigation and on the platform version. A static counter tracks
 * forward loads. Back navigation either hands off to the ConfirmBack command when it is available,
 * or steps back and decrements the counter; the experience closes when the session cannot go back
 * or the counter reaches zero.
 */
using System;
using Microsoft.MediaCenter.Hosting;
using System.Collections.Generic;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
	public class History : VirtualModelItem
	{		
		/// <summary>
		/// The count is static, so every History instance shares it. Each forward load adds one,
		/// and each NotifyBack that finds ConfirmBack unavailable removes one.
		/// </summary>
		private static int StackSize = 0;
		
		private readonly Experience Experience;
		private readonly HistorySession Session;

		public History(Experience experience)
		{	Experience = experience;
			Session = new HistorySession(experience);
			_confirmBack = new Command(this);
		}
		
		private readonly ICommand _confirmBack;
		public ICommand ConfirmBack
		{	get
			{	return _confirmBack;
			}
		}
		
		public bool Back()
		{	if(ConfirmBack.Available)
			{	ConfirmBack.Invoke();
				return true;
			}
			
			return UnconfirmedBack();
		}
		
		public void Go(string source)
		{	Session.GoToPage(source);
		}
		
		public void Go(string source, IDictionary<string, object> properties)
		{	Session.GoToPage(source, properties);
		}
		
		public void Go(string source, PropertySet propertySet)
		{	Dictionary<string, object> dictionary = new Dictionary<string, object>();
			// Only string keys are copied; entries with other key types are dropped.
			foreach(object key in propertySet.Entries.Keys)
			{	if(key is string)
					dictionary.Add((string)key, propertySet[key]);
			}
			
			Go(source, dictionary);
		}
		
		[MarkupVisible]
		internal bool NotifyBack()
		{	if(ConfirmBack.Available)
			{	ConfirmBack.Invoke();
				return true;
			}
			else
			{	StackSize--;
				if(StackSize == 0)
				{	Replace("Page.Empty");
					Experience.State = ExperienceState.Closing;
				}
				return true;
			}
		}
		
		public void Replace(string source)
		{	Session.ReplacePage(source);
		}
		
		public bool UnconfirmedBack()
		{	if(!Session.BackPage())
			{	Replace("Page.HACK_CloseApplication");
				Experience.State = ExperienceState.Closing;
				return false;
			}
			
			// Availability is cleared first so that the NotifyBack call below takes its counting
			// branch instead of invoking the confirmation again.
			ConfirmBack.Available = false;
			NotifyBack();
			
			return true;
		}
		
		private class HistorySession : HistoryOrientedPageSession
		{	private readonly Experience Experience;
			private readonly Dictionary<string, object> Properties;
			
			public HistorySession(Experience experience)
			{	Experience = experience;
				Properties = new Dictionary<string, object>();
				Properties["Experience"] = Experience;
			}
			
			public override void GoToPage(string source, IDictionary<string, object> sourceData, IDictionary<string, object> uiProperties)
			{	base.GoToPage(Experience.Current.Library.ReferenceUI(source), sourceData, uiProperties);
			}
			
			private bool _isFirstNav = true;
			protected override void LoadPage(object target, string source, IDictionary<string, object> sourceData, IDictionary<string, object> uiProperties, bool navigateForward)
			{	if(target == null)
				{	target = Experience.Root;
				}
				
				Dictionary<string, object> properties = new Dictionary<string, object>();
				if(Properties != null)
				{	foreach(string key in Properties.Keys)
					{	properties[key] = Properties[key];
					}
				}

				if(uiProperties != null)
				{	foreach(string key in uiProperties.Keys)
					{	properties[key] = uiProperties[key];
					}
				}
				
				Experience.PushBusy();
				
				// The busy state is pushed before either path. Later loads on platforms before
				// Windows 7 are deferred to an idle callback at high priority, with the merged
				// properties captured for that callback.
				if(_isFirstNav || Experience.Environment.Version >= Environment.Versions.Windows7)
				{	_isFirstNav = false;
					LoadPageDelegate(target, source, sourceData, properties, navigateForward);
				}
				else
				{	Experience.ExecuteOnIdle(delegate {
						LoadPageDelegate(target, source, sourceData, properties, navigateForward);
					}, Priority.High);
				}
			}
			
			private void LoadPageDelegate(object target, string source, IDictionary<string, object> sourceData, IDictionary<string, object> uiProperties, bool navigateForward)
			{	base.LoadPage(target, Experience.Current.Library.ReferenceUI(source), sourceData, uiProperties, navigateForward);
				if(navigateForward)
					StackSize++;
			}
			
			public void ReplacePage(string source)
			{	LoadPage(null, source, null, Properties, false);
			}
		}
	}
}
