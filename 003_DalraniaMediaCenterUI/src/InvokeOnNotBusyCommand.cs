/*
 * Command that runs a wrapped command at once if the current experience is not busy. Otherwise it
 * waits for the experience's Busy property to turn false and runs the command then. The wait is a
 * property-changed subscription that removes itself after the deferred run.
 */
using Microsoft.MediaCenter.UI;
using Dalrania.Collections;
using Dalrania.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
  public class InvokeOnNotBusyCommand : VirtualCommand
  {
    private static readonly PropertyKey<ICommand> CommandKey = new PropertyKey<ICommand>("Command");

    public ICommand Command
    {
      get { return InvokeOnNotBusyCommand.CommandKey[this]; }
      set { InvokeOnNotBusyCommand.CommandKey[this] = value; }
    }

    protected override void OnInvoked()
    {
      base.OnInvoked();

      if (this.Command != null)
      {
        if (!Experience.Current.Busy)
        {
          this.Command.Invoke();
        }
        else
        {
          Experience.Current.PropertyChanged += this.Experience_PropertyChanged;
        }
      }
    }

    private void Experience_PropertyChanged(IPropertyObject sender, string property)
    {
      switch (property)
      {
        case "Busy":
          // Command is read again at this point, so a command swapped or cleared while waiting is
          // the one that runs, or nothing runs.
          if (!Experience.Current.Busy)
          {
            if (this.Command != null)
              this.Command.Invoke();

            Experience.Current.PropertyChanged -= this.Experience_PropertyChanged;
          }
          break;
      }
    }
  }
}
