/*
 * Command that, when invoked, invokes each command in its Commands list in list order. It either
 * runs them at once in turn or queues each one on the current experience's idle execution. The
 * list is created once in the constructor and kept. Assigning Commands replaces its contents, not
 * the list object.
 */
using System;
using Microsoft.MediaCenter.UI;
using System.Collections.Generic;
using Dalrania.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
	public class CommandSequence : VirtualCommand
	{
		private static readonly PropertyKey<bool> InvokeEachOnIdleKey = new PropertyKey<bool>("InvokeEachOnIdle", false);

    public CommandSequence() : this(null)
		{
		}

		public CommandSequence(IModelItemOwner owner)
			: this(owner , "" , null)
		{
		}

		public CommandSequence(IModelItemOwner owner, EventHandler invokedHandler)
			: this(owner, "" , invokedHandler)
		{
		}

		public CommandSequence(IModelItemOwner owner, string description, EventHandler invokedHandler)
			: base(owner, description, invokedHandler)
		{
			_commands = new ListDataSet<ICommand>();
		}

	  private ListDataSet<ICommand> _commands;
    public ListDataSet<ICommand> Commands
		{
			get { return _commands; }
			set
			{
				// Clearing and then copying keeps the same list instance, so anything already
				// holding Commands still sees the current contents.
				_commands.Clear();
				_commands.AddRange(value);
			}
		}

    public bool InvokeEachOnIdle
    {
      get { return CommandSequence.InvokeEachOnIdleKey[this]; }
      set { CommandSequence.InvokeEachOnIdleKey[this] = value; }
    }

    protected override void OnInvoked()
    {
      base.OnInvoked();

      // In idle mode each command is queued separately and this method returns before any of them
      // runs. Otherwise each runs synchronously, and a command that throws stops the ones after
      // it.
      if (this.InvokeEachOnIdle)
      {
        foreach (ICommand command in this.Commands)
        {
          Experience.Current.ExecuteOnIdle(new EmptyDelegate(command.Invoke));
        }
      }
      else
      {
        foreach (ICommand command in this.Commands)
        {
          command.Invoke();
        }
      }
    }
	}
}
