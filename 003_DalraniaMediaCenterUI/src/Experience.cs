/*
 * Base class for a Media Center add-in experience that the host loads through IAddInModule and
 * IAddInEntryPoint, with its single instance reachable through Current. The host calls Initialize
 * and then Launch, which creates the background, history, environment and keystroke parser and
 * queues the subclass Launch as idle work. The experience stays busy and in Loading until
 * IsForeground first turns true; it then becomes Active, loads settings, runs OnReady and clears
 * the initial busy count. It also offers shared threading helpers: running delegates on the
 * application thread, one per idle event in priority order, on the thread pool, or through the
 * bounded QueuedWork queue.
 */
namespace Dalrania.MediaCenter.UI
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Threading;
  using System.Windows.Forms;
  using Microsoft.MediaCenter.Hosting;
  using Microsoft.MediaCenter.UI;
  using AddInApplication = Microsoft.MediaCenter.UI.Application;

  public abstract partial class Experience : VirtualModelItem, IAddInModule, IAddInEntryPoint, IApplicationThreadInvoker
  {
    /// <summary>
    /// Stored per-instance flag behind IsForeground, written through the binding made in the Input
    /// setter.
    /// </summary>
    private static readonly PropertyKey<Boolean> IsForegroundKey = new PropertyKey<Boolean>("IsForeground");
    private static readonly PropertyKey<ExperienceState> StateKey = new PropertyKey<ExperienceState>("State", ExperienceState.Loading);

    /// <summary>
    /// A single static delegate instance, so the handler removed from the Idle event is the same
    /// one that was added.
    /// </summary>
    private static EventHandler _executeOnIdleHandler = new EventHandler(ExecuteOnIdleHandler);
    /// <summary>
    /// Idle work shared by the whole process, kept in priority order and guarded by locking the
    /// list itself.
    /// </summary>
    private static List<ExecuteOnIdleItem> _executeOnIdleList = new List<ExecuteOnIdleItem>();
    private static Experience _current;
    private static ListDataSet _emptyList = new ListDataSet(ArrayList.ReadOnly(new ArrayList()));

    private Background _background;
    /// <summary>
    /// Starts at 1, so Busy is true from construction; OnPropertyChanged pops this first count once
    /// the experience first comes to the foreground.
    /// </summary>
    private Int32 _busyCount = 1;
    private Environment _environment;
    private History _history;
    private IPropertyObject _input;
    private Boolean _isRemoteKey = false;
    private KeystrokeParser _keystrokeParser;
    private Library _library;
    private DateTime _lastCloseAttempt = DateTime.MinValue;
    private OverlayList _overlays;
    private IPropertyObject _root;
    private readonly SettingsBase _settings;

    private event RemoteControlButtonPressDelegate _remoteControlButtonPressed;

    static Experience()
    {
    }

    /// <summary>
    /// Only one experience may exist, and a second construction throws. CreateSettings is virtual
    /// and runs here, before any derived constructor body, so an override must not rely on fields
    /// that the derived constructor sets.
    /// </summary>
    public Experience()
      : base(null, null)
    {
      if (_current != null) throw new Exception("Experience already created.");
      _current = this;

      _library = new Library(this);
      _overlays = new OverlayList(this);

      _settings = CreateSettings();
    }

    #region IAddInModule Members

    /// <summary>
    /// Publishes this instance in appInfo under "Experience" before the subclass Initialize runs,
    /// so that code already finds it there.
    /// </summary>
    void IAddInModule.Initialize(Dictionary<String, Object> appInfo, Dictionary<String, Object> entryPointInfo)
    {
      Debug("-- INITIALIZE --");
      appInfo["Experience"] = this;
      Initialize(appInfo, entryPointInfo);
      Debug("-- INITIALIZE COMPLETE --");
    }

    void IAddInModule.Uninitialize()
    {
      Debug("-- UNINITIALIZE --");
      Uninitialize();
      // The parser is created only in Launch, so there is none without an earlier Launch.
      if (_keystrokeParser != null) _keystrokeParser.Dispose();
      Debug("-- UNINITIALIZE COMPLETE --");
    }

    #endregion

    #region IAddInEntryPoint Members

    /// <summary>
    /// Environment is created before the keystroke parser, whose remote check reads
    /// Environment.RemoteControlDeviceNames; a failed parser registration throws out of this
    /// method. The subclass Launch does not run here but is queued as a High priority idle item.
    /// </summary>
    void IAddInEntryPoint.Launch(AddInHost host)
    {
      Debug("-- ENTRY POINT LAUNCH --");
      _background = new Background(this);
      _history = new History(this);
      _environment = new Environment(this);
      _keystrokeParser = new KeystrokeParser(this);
      Settings.OnReady();
      History.Replace("Experience");
      ExecuteOnIdle(WrapLaunch, Priority.High);
      Debug("-- ENTRY POINT LAUNCH COMPLETE --");
    }

    #endregion

    #region IApplicationThreadInvoker Members

    void IApplicationThreadInvoker.ExecuteOnApplicationThreadASAP(EmptyDelegate method)
    {
      ExecuteOnApplicationThreadASAP(method);
    }

    void IApplicationThreadInvoker.ExecuteOnApplicationThread(EmptyDelegate method, TimeSpan delay)
    {
      ExecuteOnApplicationThread(method, delay);
    }

    void IApplicationThreadInvoker.ExecuteOnApplicationThread(EmptyDelegate method)
    {
      ExecuteOnApplicationThread(method);
    }

    void IApplicationThreadInvoker.ExecuteOnIdle(EmptyDelegate method)
    {
      Current.ExecuteOnIdle(method);
    }

    void IApplicationThreadInvoker.ExecuteOnIdle(EmptyDelegate method, Priority priority)
    {
      Current.ExecuteOnIdle(method, priority);
    }

    void IApplicationThreadInvoker.ExecuteOnWorkerThread(EmptyDelegate method)
    {
      ExecuteOnWorkerThread(method);
    }

    void IApplicationThreadInvoker.QueueWork(EmptyDelegate method, Int32 priority)
    {
      QueueWork(method, priority);
    }

    #endregion

    #region Public Properties

    protected internal abstract String AppCompany { get; }

    protected internal abstract Guid AppID { get; }

    protected internal abstract String AppName { get; }

    protected internal abstract Version AppVersion { get; }

    public Background Background
    {
      get { return _background; }
    }

    [MarkupVisible]
    internal Boolean Busy
    {
      get { return _busyCount > 0; }
    }

    public static Experience Current
    {
      get { return _current; }
    }

    public ListDataSet EmptyList
    {
      get { return _emptyList; }
    }

    public Environment Environment
    {
      get { return _environment; }
    }

    public String FriendlyVersion
    {
      get
      {
        Version version = AppVersion;
        // A build number becomes a letter suffix: 1.2 with build 1 gives "1.2a", build 2 gives
        // "1.2b". Build 0 adds nothing.
        return String.Format("{0}.{1}{2}", version.Major, version.Minor,
                             version.Build == 0 ? "" : ((Char)(96 + version.Build)).ToString());
      }
    }

    public AddInHost Host
    {
      get { return AddInHost.Current; }
    }

    public Library Library
    {
      get { return _library; }
    }

    [MarkupVisible]
    internal OverlayList Overlays
    {
      get { return _overlays; }
    }

    public History History
    {
      get { return _history; }
    }

    internal IPropertyObject Input
    {
      get { return _input; }
      [MarkupVisible]
      set
      {
        // The input object can be set only once; a second value throws inside the try and is only
        // logged, leaving the first binding in place. On the first set, BindFromSource receives
        // the source's FullyEnabled property name and this object's IsForeground property name.
        try
        {
          if (_input == null)
          {
            _input = value;
            BindFromSource(_input, "FullyEnabled", "IsForeground");
          }
          else
          {
            throw new Exception("Tried to reset experience input.");
          }
        }
        catch (Exception x)
        {
          Debug("-- INPUT BINDING FAILED! --", x);
        }
      }
    }

    public Boolean IsForeground
    {
      // True only when the stored flag is set and the host also reports this application in the
      // foreground.
      get { return IsForegroundKey[this] && Host.ApplicationContext.IsForegroundApplication; }
      set { IsForegroundKey[this] = value; }
    }

    public Boolean IsRemoteKey
    {
      get { return _isRemoteKey; }
      internal set
      {
        // Listeners hear about IsRemoteKey only when its value changes, not on every input
        // message.
        if (_isRemoteKey == value) return;
        _isRemoteKey = value;
        FirePropertyChanged("IsRemoteKey");
      }
    }

    public event RemoteControlButtonPressDelegate RemoteControlButtonPress
    {
      add { _remoteControlButtonPressed += value; }
      remove { _remoteControlButtonPressed -= value; }
    }

    internal IPropertyObject Root
    {
      get { return _root; }
      [MarkupVisible]
      set
      {
        // Unlike Input, a second Root assignment throws to the caller instead of being logged.
        if (_root == null)
        {
          try
          {
            _root = value;
          }
          catch (Exception x)
          {
            Debug("** SETTING ROOT FAILED! **", x);
          }
        }
        else
        {
          throw new Exception("Tried to reset experience root!");
        }
      }
    }

    public SettingsBase Settings
    {
      get { return GetSettings(); }
    }

    public ExperienceState State
    {
      get { return StateKey[this]; }
      internal set { StateKey[this] = value; }
    }

    protected internal virtual Boolean UseAutomaticUpdateService
    {
      get { return true; }
    }

    /// <summary>
    /// Closes the application in two High priority idle steps that run on separate idle events in
    /// this order. The first sends a backspace keystroke while the application is still in the
    /// foreground, and the second forces a PageSession close if the application is still in the
    /// foreground. The busy count pushed here is not popped in this method.
    /// </summary>
    [MarkupVisible]
    internal void HACK_CloseApplication()
    {
      Debug("-- HACK_CloseApplication --");

      // Busy, so the overlay gets hidden.
      PushBusy();

      // Send a backspace to the estart window.
      ExecuteOnIdle(() =>
      {
        if (Host.ApplicationContext.IsForegroundApplication) SendKeys.SendWait("{BS}");
      }, Priority.High);

      // If we're still in the application, forcefully close it.
      ExecuteOnIdle(() =>
      {
        try
        {
          if (Host.ApplicationContext.IsForegroundApplication)
          {
            Debug("-- FORCING CLOSE --");
            PageSession.Current.Close();
          }
        }
        catch (Exception x)
        {
          Debug("** ERROR FORCING CLOSE **", x);
        }
      }, Priority.High);
    }
    #endregion

    #region Public Methods

    public void Close()
    {
      // Steps back through History until UnconfirmedBack returns false.
      while (History.UnconfirmedBack())
        ;
    }

    protected virtual SettingsBase CreateSettings()
    {
      return new SettingsBase(this);
    }

    public void EditText(EditableText text)
    {
      // Int32.MaxValue is passed as the maximum length, so the default call does not limit the
      // text.
      EditText(text, false, Int32.MaxValue);
    }

    public void EditText(EditableText text, Boolean isPassword, Int32 maximumLength)
    {
      Host.MediaCenterEnvironment.ShowOnscreenKeyboard(text, isPassword, maximumLength);
    }

    public void ExecuteOnIdle(EmptyDelegate handler)
    {
      ExecuteOnIdle(handler, Priority.Normal);
    }

    /// <summary>
    /// Keeps idle items sorted by priority. Preempt goes to the very front, ahead of any older
    /// Preempt items; any other priority goes after every queued item of the same or lower
    /// priority, so equal priorities run in the order queued. With items at priorities A, B, B,
    /// where A is lower than B, a new A lands second and a new B lands last.
    /// </summary>
    public void ExecuteOnIdle(EmptyDelegate handler, Priority priority)
    {
      if (AddInApplication.IsApplicationThread)
      {
        lock (_executeOnIdleList)
        {
          Int32 inserted = 0;
          if (priority == Priority.Preempt)
          {
            _executeOnIdleList.Insert(0, new ExecuteOnIdleItem(handler, priority));
          }
          else
          {
            Int32 count = _executeOnIdleList.Count;
            if (count == 0 || priority >= _executeOnIdleList[count - 1].Priority)
            {
              _executeOnIdleList.Add(new ExecuteOnIdleItem(handler, priority));
              inserted = count - 1;
            }
            else
            {
              inserted = 0;
              for (; inserted < count; ++inserted)
              {
                if (priority < _executeOnIdleList[inserted].Priority)
                {
                  _executeOnIdleList.Insert(inserted, new ExecuteOnIdleItem(handler, priority));
                  break;
                }
              }
            }
          }
          // A count of one means the list was empty before this call, so the handler is attached
          // to Idle just once; ExecuteOnIdleHandler detaches it when the list empties.
          if (_executeOnIdleList.Count == 1)
          {
            AddInApplication.Idle += _executeOnIdleHandler;
          }
        }
      }
      else
      {
        // Calls from other threads re-enter this method on the application thread after
        // ExecuteOnApplicationThread's 1 ms deferral, so insertion happens on the application
        // thread.
        ExecuteOnApplicationThread(() => ExecuteOnIdle(handler, priority));
      }
    }

    /// <summary>
    /// Runs at most one queued item per Idle event, removing it under the lock but calling it after
    /// the lock is released. Once the list is empty the handler detaches, and no further Idle
    /// events reach it until ExecuteOnIdle adds an item again.
    /// </summary>
    private static void ExecuteOnIdleHandler(Object sender, EventArgs e)
    {
      EmptyDelegate method = null;
      lock (_executeOnIdleList)
      {
        if (_executeOnIdleList.Count > 0)
        {
          method = _executeOnIdleList[0].Method;
          _executeOnIdleList.RemoveAt(0);
        }
        if (_executeOnIdleList.Count == 0)
        {
          AddInApplication.Idle -= _executeOnIdleHandler;
        }
      }
      if (method != null)
      {
        try
        {
          method();
        }
        catch (Exception x)
        {
          VirtualModelItem.Debug(typeof(Experience), "** ERROR IN IDLE HANDLER **", x);
        }
      }
    }

    /// <summary>
    /// Runs the delegate on a thread pool thread; an exception is logged and does not reach the
    /// pool.
    /// </summary>
    public static void ExecuteOnWorkerThread(EmptyDelegate method)
    {
      ThreadPool.QueueUserWorkItem((args) =>
      {
        try
        {
          method();
        }
        catch (Exception x)
        {
          Log.Emit("Error on worker thread", x);
        }

      });
    }

    /// <summary>
    /// On the application thread the delegate runs inline before this method returns; on any other
    /// thread it is deferred with zero delay.
    /// </summary>
    public static void ExecuteOnApplicationThreadASAP(EmptyDelegate method)
    {
      if (AddInApplication.IsApplicationThread)
      {
        try
        {
          method();
        }
        catch (Exception x)
        {
          Log.Emit("** ERROR ON INLINED DEFERRED INVOKE **", x);
        }
      }
      else
      {
        ExecuteOnApplicationThread(method, TimeSpan.Zero);
      }
    }

    public static void ExecuteOnApplicationThread(EmptyDelegate method, TimeSpan delay)
    {
      // Inline execution needs both a zero delay and the application thread, and every other case
      // goes through DeferredInvoke with the given delay. Exceptions are logged on both paths.
      if (delay == TimeSpan.Zero && AddInApplication.IsApplicationThread)
      {
        try
        {
          method();
        }
        catch (Exception x)
        {
          Log.Emit("** ERROR EXECUTING **", x);
        }
      }
      else
      {
        AddInApplication.DeferredInvoke((args) =>
        {
          try
          {
            method();
          }
          catch (Exception x)
          {
            Log.Emit("Error on deferred invoke", x);
          }
        }, delay);
      }
    }

    public static void ExecuteOnApplicationThread(EmptyDelegate method)
    {
      // A 1 ms delay never equals TimeSpan.Zero, so this overload always defers, even on the
      // application thread.
      ExecuteOnApplicationThread(method, TimeSpan.FromMilliseconds(1));
    }

    protected internal SettingsBase GetSettings()
    {
      return _settings;
    }

    protected internal void InternalFirePropertyChanged(String property)
    {
      FirePropertyChanged(property);
    }

    protected virtual void Initialize(Dictionary<String, Object> appInfo, Dictionary<String, Object> entryPointInfo)
    {
    }

    protected virtual void Launch()
    {
      // Update-service registration runs on a worker thread only when UseAutomaticUpdateService is
      // true. It records use of this AppID and version, and it configures the product only if the
      // product is installed and not yet configured. Any failure becomes a debug line.
      if (UseAutomaticUpdateService) ExecuteOnWorkerThread(() =>
      {
        try
        {
          if (Remoting.RegisteredProducts.IsServiceAvailable)
          {
            Remoting.RegisteredProducts.RegisterUse(AppID, AppVersion);
            if (Remoting.RegisteredProducts.IsProductInstalled(AppID))
            {
              if (!Remoting.RegisteredProducts.IsProductConfigured(AppID))
              {
                Remoting.RegisteredProducts.ConfigureProduct(AppID, true, true, true);
              }
            }
          }
        }
        catch
        {
          Debug("** CONFIGURE UPDATES ERROR **");
        }
      });
    }

    protected override void OnPropertyChanged(String property)
    {
      base.OnPropertyChanged(property);

      switch (property)
      {
        case "IsForeground":

          // Runs once, because State leaves Loading here and later foreground changes skip this
          // block. Both items are High priority and queued in this order, so WrapOnReady runs
          // before PopBusy clears the initial busy count.
          if (IsForeground && State == ExperienceState.Loading)
          {
            State = ExperienceState.Active;
            ExecuteOnIdle(WrapOnReady, Priority.High);
            ExecuteOnIdle(PopBusy, Priority.High);
          }
          break;
      }
    }

    protected virtual void OnReady()
    {
    }

    public void PushBusy()
    {
      ++_busyCount;
      // Only the step from 0 to 1 changes Busy, so only that push raises the event.
      if (_busyCount == 1) FirePropertyChanged("Busy");
    }

    public void PushOverlay(String childUI)
    {
      PushOverlay(childUI, null);
    }

    public void PushUnframedOverlay(String uiName)
    {
      PushOverlay(new UnframedOverlayContext(uiName));
    }

    public void PushOverlay(String childUI, String caption)
    {
      PushOverlay(new OverlayContext(childUI, caption));
    }

    public void PushOverlay(OverlayContext context)
    {
      Overlays.Push(context);
    }

    public void PopBusy()
    {
      // Pops must match pushes: a pop at zero throws without changing the count, and only the step
      // from 1 to 0 raises Busy.
      if (_busyCount == 0) throw new Exception("Not busy.");
      --_busyCount;
      if (_busyCount == 0) FirePropertyChanged("Busy");
    }

    public void PopOverlay()
    {
      Overlays.Pop();
    }

    protected virtual void Uninitialize()
    {
    }

    /// <summary>
    /// Runs the subclass Launch from the idle queue; a failure is logged and does not stop startup.
    /// </summary>
    private void WrapLaunch()
    {
      Debug("-- EXPERIENCE LAUNCH --");
      try
      {
        Launch();
        Debug("-- EXPERIENCE LAUNCH COMPLETE --");
      }
      catch (Exception x)
      {
        Debug("-- EXPERIENCE LAUNCH FAILED! -- ", x);
      }
    }

    protected void WrapOnReady()
    {
      Debug("-- READY --");
      try
      {
        // Settings are loaded before OnReady, so the override sees the loaded values; a failure in
        // either step is logged.
        GetSettings().Load();
        OnReady();
        Debug("-- READY COMPLETE --");
      }
      catch (Exception x)
      {
        Debug("-- READY FAILED! -- ", x);
      }
    }

    #endregion

    #region Static Methods

    public static void QueueWork(EmptyDelegate workerMethod, Int32 priority)
    {
      // The QueuedWork constructor both enqueues the item and tries to start it, so the new object
      // needs no reference.
      new QueuedWork(workerMethod, priority);
    }
    #endregion
  }
}
