/*
 * Holds the state behind a commands-and-options screen: a list of commands, a list of pages, two
 * titles and a content source. Pages sit on a notifying list whose insert event can make the new
 * page current. Setting the current page marks it as the only selected page and copies its title
 * and source into ContentTitle and ContentSource, each of which raises its own notification when
 * its value differs.
 */
using System.Collections;
using Dalrania.Collections;
using Microsoft.MediaCenter.UI;

namespace Dalrania.MediaCenter.UI
{	/// <summary>
	/// This context provides sufficient MediaCenter context to support a 'Commands&amp;Options' screen layout.
	/// </summary>
	public class CommandContentContext : VirtualModelItem
	{	private ListDataSet _commands;
		private ListDataSet _pages;
		private string _commandTitle = "";
		private string _contentTitle = "";
		private string _contentSource;
		private CommandContentContextPage _currentPage;
		
		public CommandContentContext()
			: base(null, "")
		{	NotifyingList<CommandContentContextPage> pagesBackingList = new NotifyingList<CommandContentContextPage>();
			// The handler is subscribed before the data set wraps the list, so every insert,
			// including the first, runs Pages_Inserted.
			pagesBackingList.Inserted += new NotifyingListInsertDelegate<CommandContentContextPage>(Pages_Inserted);
			
			_commands = new ArrayListDataSet();
			_pages = new ListDataSet(pagesBackingList);
		}
		
		public IList Commands
		{	get
			{	return _commands;
			}
		}
		
		public IList Pages
		{	get
			{	return _pages;
			}
		}
		
		public string CommandTitle
		{	get
			{	return _commandTitle;
			}
			set
			{	if(_commandTitle == value)
					return;
				_commandTitle = value;
				FirePropertyChanged("CommandTitle");
			}
		}
		
		public string ContentTitle
		{	get
			{	return _contentTitle;
			}
			set
			{	if(_contentTitle == value)
					return;
				_contentTitle = value;
				FirePropertyChanged("ContentTitle");
			}
		}
		
		public string ContentSource
		{	get
			{	return _contentSource;
			}
			set
			{	if(_contentSource == value)
					return;
				_contentSource = value;
				FirePropertyChanged("ContentSource");
			}
		}
		
		public CommandContentContextPage CurrentPage
		{	get
			{	return _currentPage;
			}
			set
			{	if(_currentPage == value)
					return;
				
				_currentPage = value;
				
				foreach(CommandContentContextPage page in Pages)
				{	page.Selected = (page == value);
				}
				
				// A null page still clears every Selected flag above, but it leaves the last title
				// and source in place.
				if(value != null)
				{	ContentTitle = value.Title;
					ContentSource = value.Source;
				}
				
				FirePropertyChanged("CurrentPage");
			}
		}
		
		/// <summary>
		/// The first page inserted becomes current, and a later page takes over only if it arrives
		/// already marked Selected.
		/// </summary>
		private void Pages_Inserted(NotifyingList<CommandContentContextPage> list, int index, CommandContentContextPage item)
		{	if(CurrentPage == null || item.Selected)
			{	CurrentPage = item;
			}
		}
	}
}
