/*
 * Backs a pivot control's markup with values kept in the property store through static PropertyKey
 * fields, each with its own default. It also holds color and font sets and an optional Choice.
 * ChevronsVisible is derived from State and HideChevronsWhenDormant, and change notifications are
 * relayed so that bindings on State and ChevronsVisible refresh when related values or the
 * attached Choice change.
 */
using Microsoft.MediaCenter.UI;

namespace Dalrania.MediaCenter.UI
{	public class PivotContext : VirtualModelItem
	{	private static readonly PropertyKey<bool> MouseOverKey = new PropertyKey<bool>("MouseOver", false);
		private static readonly PropertyKey<bool> HideChevronsWhenDormantKey = new PropertyKey<bool>("HideChevronsWhenDormant", false);
		private static readonly PropertyKey<bool> HideUnselectedItemsWhenDormantKey = new PropertyKey<bool>("HideUnselectedItemsWhenDormant", false);
		private static readonly PropertyKey<ITransformer> LabelTransformerKey = new PropertyKey<ITransformer>("LabelTransformer", null);
		private static readonly PropertyKey<IPropertyObject> RepeaterKey = new PropertyKey<IPropertyObject>("Repeater", null);
		private static readonly PropertyKey<IPropertyObject> ScrollerKey = new PropertyKey<IPropertyObject>("Scroller", null);
		private static readonly PropertyKey<UIState> StateKey = new PropertyKey<UIState>("State", UIState.None);
		private static readonly PropertyKey<Inset> UnfocusedItemMarginsKey = new PropertyKey<Inset>("UnfocusedItemMargins", Inset.Zero);
		
		private Choice _choice;
		
		public PivotContext()
		{	_colorSet = new StateManagerColorSet();
			_fontSet = new StateManagerFontSet();
			// Going through the setter puts a transformer into the property store from the start.
			LabelTransformer = new LabelTransformer();
		}
		
		public Choice Choice
		{	get
			{	return _choice;
			}
			// The handler moves from the old choice to the new one, so only the attached choice
			// drives notifications, and a replaced choice no longer holds this context as a
			// subscriber.
			set
			{	if(_choice != value)
				{	if(_choice != null)
					{	_choice.PropertyChanged -= Choice_PropertyChanged;
					}
					
					_choice = value;
					
					if(_choice != null)
					{	_choice.PropertyChanged += Choice_PropertyChanged;
					}
					
					FirePropertyChanged("Choice");
				}
			}
		}
		
		private StateManagerColorSet _colorSet;
		public StateManagerColorSet ColorSet
		{	get
			{	return _colorSet;
			}
		}
		
		/// <summary>
		/// False only when HideChevronsWhenDormant is set and State is Dormant; with the flag set,
		/// any other state still shows chevrons.
		/// </summary>
		public bool ChevronsVisible
		{	get
			{	return !HideChevronsWhenDormant || !(State == UIState.Dormant);
			}
		}
		
		private StateManagerFontSet _fontSet;
		public StateManagerFontSet FontSet
		{	get
			{	return _fontSet;
			}
		}
		
		public bool HideChevronsWhenDormant
		{	get
			{	return HideChevronsWhenDormantKey[this];
			}
			set
			{	HideChevronsWhenDormantKey[this] = value;
			}
		}
		
		public bool HideUnselectedItemsWhenDormant
		{	get
			{	return HideUnselectedItemsWhenDormantKey[this];
			}
			set
			{	HideUnselectedItemsWhenDormantKey[this] = value;
			}
		}
		
		public ITransformer LabelTransformer
		{	get
			{	return LabelTransformerKey[this];
			}
			// Null is replaced by a new LabelTransformer, so after a set this property never reads
			// back null.
			set
			{	LabelTransformerKey[this] = (value == null)?new LabelTransformer():value;
			}
		}
		
		public bool MouseOver
		{	get
			{	return MouseOverKey[this];
			}
			set
			{	MouseOverKey[this] = value;
			}
		}
		
		public Inset UnfocusedItemMargins
		{	get
			{	return UnfocusedItemMarginsKey[this];
			}
			set
			{	UnfocusedItemMarginsKey[this] = value;
			}
		}
		
		public IPropertyObject Repeater
		{	get
			{	return RepeaterKey[this];
			}
			set
			{	RepeaterKey[this] = value;
			}
		}
		
		public IPropertyObject Scroller
		{	get
			{	return ScrollerKey[this];
			}
			set
			{	ScrollerKey[this] = value;
			}
		}
		
		public UIState State
		{	get
			{	return StateKey[this];
			}
			set
			{	StateKey[this] = value;
			}
		}
		
		protected override void OnPropertyChanged(string property)
		{	base.OnPropertyChanged(property);
			
			// Margin and label-transformer changes are announced as a State change, and State or
			// flag changes are announced as a ChevronsVisible change, so markup bound to those
			// names reevaluates.
			switch(property)
			{	case "UnfocusedItemMargins":
				case "LabelTransformer":
					FirePropertyChanged("State");
					break;
				
				case "State":
				case "HideChevronsWhenDormant":
					FirePropertyChanged("ChevronsVisible");
					break;
			}
		}
		
		/// <summary>
		/// Any property change on the choice refreshes both derived notifications, whatever the
		/// property's name.
		/// </summary>
		private void Choice_PropertyChanged(IPropertyObject sender, string property)
		{	FirePropertyChanged("ChevronsVisible");
			FirePropertyChanged("State");
		}
	}
}
