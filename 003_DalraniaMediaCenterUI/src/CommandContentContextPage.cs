/*
 * Model item for one page entry: a label, a title, a selection flag and a UI source reference.
 * Each setter raises a property-changed notification only when the new value differs from the
 * stored one.
 */
using Microsoft.MediaCenter.UI;
using Dalrania.Collections;
using Dalrania.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
  public class CommandContentContextPage : VirtualModelItem
  {
    public CommandContentContextPage()
      : base(null, "")
    {
    }

    private string _label = "";
    public string Label
    {
      get { return _label; }
      set
      {
        // Comparing first means that re-assigning the same label raises no notification.
        if (_label == value) return;

        _label = value;
        this.FirePropertyChanged("Label");
      }
    }

    private string _source;
    public string Source
    {
      // The stored name is resolved on every read through the current experience's library. A name
      // without "://" comes back as the library URI plus "#" and the name, while null or a full
      // URI comes back as is.
      get { return Experience.Current.Library.ReferenceUI(_source); }
      set
      {
        if (_source == value) return;

        _source = value;
        this.FirePropertyChanged("Source");
      }
    }

    private bool _selected;
    public bool Selected
    {
      get { return _selected; }
      set
      {
        if (_selected == value) return;
        _selected = value;
        this.FirePropertyChanged("Selected");
      }
    }

    private string _title = "";
    public string Title
    {
      get { return _title; }
      set
      {
        if (_title == value) return;

        _title = value;
        this.FirePropertyChanged("Title");
      }
    }
  }
}
