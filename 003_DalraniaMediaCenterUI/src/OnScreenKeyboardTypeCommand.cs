/*
 * Command whose Text is stored as its Description and typed into an on-screen keyboard context
 * when invoked. Nothing is typed if no context is set. Description changes are raised again as
 * Text changes, so bindings on either name update.
 */
using System;
using Microsoft.MediaCenter.UI;

namespace Dalrania.MediaCenter.UI
{
	public class OnScreenKeyboardTypeCommand : Command
	{
		private OnScreenKeyboardContext _context;

		public OnScreenKeyboardTypeCommand() { }

		public OnScreenKeyboardContext Context
		{
			get { return _context; }
			set { _context = value; }
		}

		public string Text
		{
			get { return Description; }
			set { Description = value; }
		}

		protected override void OnInvoked()
		{
			base.OnInvoked();

			if (Context != null)
				Context.Type(Text);
		}

		protected override void OnPropertyChanged(string property)
		{
			base.OnPropertyChanged(property);

			switch (property)
			{
				case "Description":
					FirePropertyChanged("Text");
					break;
			}
		}
	}
}
