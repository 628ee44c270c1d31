using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;
using Microsoft.Win32;
using Dalrania.Collections;
using Dalrania.Text;
using Dalrania.MediaCenter.Remoting;

namespace Dalrania.MediaCenter.UI
{
  /// <summary>
  /// Represents the settings base.
  /// </summary>
  public class SettingsBase : VirtualModelItem
  {
    /// <summary>
    /// The path to the category root folder.
    /// </summary>
    private const string StartMenuCategoryRootPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Media Center\Extensibility\Categories";

    /// <summary>
    /// The path to the application root folder.
    /// </summary>
    private const string StartMenuApplicationRootPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Media Center\Start Menu\Applications";

    /// <summary>
    /// The path of the entry points application root.
    /// </summary>
    protected const string EntryPointsRootPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Media Center\Extensibility\Entry Points";

    /// <summary>
    /// A property key for the animate background setting.
    /// </summary>
    private static readonly PropertyKey<bool> AnimateBackgroundCurrentKey = new PropertyKey<bool>("AnimateBackgroundCurrent", false);

    /// <summary>
    /// A property key for the automatic update setting.
    /// </summary>
    private static readonly PropertyKey<bool> AutomaticUpdateAvailableKey = new PropertyKey<bool>("AutomaticUpdateAvailable", true);

    /// <summary>
    /// A property key for the automatic update setting.
    /// </summary>
    private static readonly PropertyKey<bool> AutomaticUpdateKey = new PropertyKey<bool>("AutomaticUpdate", true);

    /// <summary>
    /// A property key for the automatic update setting.
    /// </summary>
    private static readonly PropertyKey<bool> AutomaticUpdateCurrentKey = new PropertyKey<bool>("AutomaticUpdateCurrent", true);

    /// <summary>
    /// A property key for the DebugTrace setting.
    /// </summary>
    private static readonly PropertyKey<bool> DebugTraceKey = new PropertyKey<bool>("DebugTrace", false);

    /// <summary>
    /// A property key for the installation path.
    /// </summary>
    private static readonly PropertyKey<string> InstallPathKey = new PropertyKey<string>("InstallPath", null);

    /// <summary>
    /// A property key for the development environment setting.
    /// </summary>
    private static readonly PropertyKey<bool> IsDevelopmentEnvironmentKey = new PropertyKey<bool>("IsDevelopmentEnvironment", false);

    /// <summary>
    /// A property key for the current language setting.
    /// </summary>
    private static readonly PropertyKey<TranslatableLanguage> LanguageCurrentKey = new PropertyKey<TranslatableLanguage>("LanguageCurrent", TranslatableLanguage.English);

    /// <summary>
    /// A property key for the show on start menu setting.
    /// </summary>
    private static readonly PropertyKey<bool> ShowOnStartMenuAvailableKey = new PropertyKey<bool>("ShowOnStartMenuAvailable", true);

    /// <summary>
    /// A property key for the show on start menu setting.
    /// </summary>
    private static readonly PropertyKey<bool> ShowOnStartMenuKey = new PropertyKey<bool>("ShowOnStartMenu", false);

    /// <summary>
    /// A property key for the show on start menu setting.
    /// </summary>
    private static readonly PropertyKey<bool> ShowOnStartMenuCurrentKey = new PropertyKey<bool>("ShowOnStartMenuCurrent", false);

    /// <summary>
    /// A property key for the start menu items in lower case setting.
    /// </summary>
    private static readonly PropertyKey<bool> StartMenuItemsInLowerCaseKey = new PropertyKey<bool>("StartMenuItemsInLowerCase", true);

    /// <summary>
    /// A property key for the start menu items in lower case setting.
    /// </summary>
    private static readonly PropertyKey<bool> StartMenuItemsInLowerCaseCurrentKey = new PropertyKey<bool>("StartMenuItemsInLowerCaseCurrent", true);

    /// <summary>
    /// A property key for the current overscan compensation setting.
    /// </summary>
    private static readonly PropertyKey<bool> OverscanCompensationCurrentKey = new PropertyKey<bool>("OverscanCompensationCurrent", false);

    /// <summary>
    /// The client ID of this machine.
    /// </summary>
    private static Guid _clientId = Guid.Empty;

    /// <summary>
    /// The language localizer for the experience.
    /// </summary>
    private readonly Localization _localization;

    /// <summary>
    /// The debug trace listener.
    /// </summary>
    private TraceListener _traceListener = null;

    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsBase"/> class.
    /// </summary>
    /// <param name="experience">The experience object.</param>
    public SettingsBase(Experience experience) : base(experience, "Settings experience")
    {
      // read the registered product settings
      try
      {
        // The install path and the development flag are read from HKLM. On failure InstallPath
        // stays null, and the Path.Combine call below then throws, which aborts construction.
        using (Node registryNode = RegistryNode.Create(Registry.LocalMachine, string.Format(@"SOFTWARE\{0}\{1}", Experience.AppCompany, Experience.AppName), false))
        {
          InstallPathKey[this] = (string)registryNode.Attributes["InstallPath"];
          IsDevelopmentEnvironmentKey[this] = (bool)registryNode.Attributes["IsDevelopmentEnvironment"];
        }
      }
      catch (Exception exception)
      {
        Debug("** ERROR GETTING: IsDevelopmentEnvironment **", exception);
      }
      Debug("InstallPath: {0}, IsDevelopmentEnvironment: {1}", InstallPath, IsDevelopmentEnvironment);

      // get the localization resource
      _localization = new Localization(Path.Combine(InstallPath, @"Resources\Localization"), TranslatableLanguage.English);

      // establish debug trace listener
      string debugFileName = ApplicationDataPath + "Debug.log";
      // A fresh Debug.log is started on each construction by deleting the old one. A locked file
      // is kept and appended to instead of failing. This listener is not stored in _traceListener,
      // so UpdateDebugTrace never removes it.
      try
      {
        if (!Directory.Exists(Path.GetDirectoryName(debugFileName)))
        {
          Directory.CreateDirectory(Path.GetDirectoryName(debugFileName));
        }
        else if (File.Exists(debugFileName))
        {
          try
          {
            File.Delete(debugFileName);
          }
          catch { }
        }
        TraceListener listener = new TextWriterTraceListener(debugFileName);
        System.Diagnostics.Debug.Listeners.Add(listener);
        Debug("-- DEBUG FILE CREATED --");
      }
      catch (Exception exception)
      {
        Debug(string.Format("Error creating debug trace file: {0}", debugFileName), exception);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the application background should be animated.
    /// </summary>
    public bool AnimateBackground
    {
      get
      {
        return Experience.Current.Background.Animate;
      }
      set
      {
        Experience.Current.Background.Animate = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the current application background should be animated.
    /// </summary>
    private bool AnimateBackgroundCurrent
    {
      get
      {
        return AnimateBackgroundCurrentKey[this];
      }
      set
      {
        AnimateBackgroundCurrentKey[this] = value;
      }
    }

    /// <summary>
    /// Gets the path to application data.
    /// </summary>
    protected virtual string ApplicationDataPath
    {
      get
      {
        return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), string.Format(@"{0}\{1}\", Experience.Current.AppCompany, Experience.Current.AppName));
      }
    }

    /// <summary>
    /// Gets a value indicating whether the automatic update service is available.
    /// </summary>
    public bool AutomaticUpdateAvailable
    {
      get
      {
        return Experience.UseAutomaticUpdateService && AutomaticUpdateAvailableKey[this];
      }
      internal set
      {
        AutomaticUpdateAvailableKey[this] = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the automatic updates are configured.
    /// </summary>
    public bool AutomaticUpdate
    {
      get
      {
        return Experience.UseAutomaticUpdateService && AutomaticUpdateKey[this];
      }
      set
      {
        AutomaticUpdateKey[this] = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the automatic updates are configured.
    /// </summary>
    private bool AutomaticUpdateCurrent
    {
      get
      {
        return Experience.UseAutomaticUpdateService && AutomaticUpdateCurrentKey[this];
      }
      set
      {
        AutomaticUpdateCurrentKey[this] = value;
      }
    }

    /// <summary>
    /// Gets a value indicating whether there are unsaved changes.
    /// </summary>
    public virtual bool Changed
    {
      get
      {
        // Each edited value is compared with its "Current" twin, which holds the last loaded or
        // saved value. A new setting needs both a live property and a Current property here, or
        // edits to it will never prompt to save.
        if (AnimateBackground != AnimateBackgroundCurrent) return true;
        // Both sides return false when Experience.UseAutomaticUpdateService is off, so the update
        // setting can never count as changed in that case.
        if (AutomaticUpdate != AutomaticUpdateCurrent) return true;
        if (Language != LanguageCurrent) return true;
        if (ShowOnStartMenu != ShowOnStartMenuCurrent) return true;
        if (StartMenuItemsInLowerCase != StartMenuItemsInLowerCaseCurrent) return true;
        if (OverscanCompensation != OverscanCompensationCurrent) return true;
        return false;
      }
    }

    /// <summary>
    /// Gets the id of this client.
    /// </summary>
    public Guid ClientID
    {
      get
      {
        // Guid.Empty marks the value as not yet loaded. A missing or unreadable ClientID leaves it
        // empty, so the registry is read again on the next call. The cache is static and shared by
        // all instances.
        if (_clientId == Guid.Empty)
        {
          // try get id from the registry
          try
          {
            using (Node registryNode = RegistryNode.Create(Registry.LocalMachine, @"SOFTWARE\Dalrania", false))
            {
              if (registryNode.HasAttribute("ClientID"))
              {
                _clientId = new Guid((string)registryNode.GetAttribute("ClientID"));
              }
              else
              {
                _clientId = Guid.Empty;
              }
            }
          }
          catch (Exception exception)
          {
            Debug("Error getting client id", exception);
            _clientId = Guid.Empty;
          }
        }
        return _clientId;
      }
    }

    /// <summary>
    /// Gets the debug items.
    /// </summary>
    [MarkupVisible]
    internal ListDataSet<string> DebugItems
    {
      get
      {
        return VirtualModelItem.DebugItemsProvider;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the debug trace file should be produced.
    /// </summary>
    private bool DebugTrace
    {
      get
      {
        return DebugTraceKey[this];
      }
      set
      {
        DebugTraceKey[this] = value;
      }
    }

    /// <summary>
    /// Gets the parent owner of this object.
    /// </summary>
    protected virtual Experience Experience
    {
      get
      {
        return Owner as Experience;
      }
    }

    /// <summary>
    /// Gets the install path.
    /// </summary>
    public string InstallPath
    {
      get
      {
        return InstallPathKey[this];
      }
    }

    /// <summary>
    /// Gets a value indicating whether the registered product is loaded in a development environment.
    /// </summary>
    public bool IsDevelopmentEnvironment
    {
      get
      {
        return IsDevelopmentEnvironmentKey[this];
      }
    }

    /// <summary>
    /// Gets or sets the language.
    /// </summary>
    private TranslatableLanguage Language
    {
      get
      {
        return Localization.Language.Language;
      }
      set
      {
        Localization.Language = Localization.LookupLanguage(value);
      }
    }

    /// <summary>
    /// Gets or sets the saved language.
    /// </summary>
    private TranslatableLanguage LanguageCurrent
    {
      get
      {
        return LanguageCurrentKey[this];
      }
      set
      {
        LanguageCurrentKey[this] = value;
      }
    }

    /// <summary>
    /// Gets the path to the local data.
    /// </summary>
    public string LocalDataPath
    {
      get
      {
        return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), string.Format(@"{0}\{1}\", Experience.Current.AppCompany, Experience.Current.AppName));
      }
    }

    /// <summary>
    /// Gets the language localizer.
    /// </summary>
    public Localization Localization
    {
      get
      {
        return _localization;
      }
    }

    /// <summary>
    /// Gets the path to shared data.
    /// </summary>
    public string SharedDataPath
    {
      get
      {
        return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), string.Format(@"{0}\{1}\", Experience.Current.AppCompany, Experience.Current.AppName));
      }
    }

    /// <summary>
    /// Gets the shared settings filename.
    /// </summary>
    protected virtual string SharedSettingsFilename
    {
      get
      {
        return Path.Combine(SharedDataPath, "Settings.xml");
      }
    }

    /// <summary>
    /// Gets a value indicating whether the application can be shown on the start menu.
    /// </summary>
    public bool ShowOnStartMenuAvailable
    {
      get
      {
        return ShowOnStartMenuAvailableKey[this];
      }
      internal set
      {
        ShowOnStartMenuAvailableKey[this] = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the application can be shown on the start menu.
    /// </summary>
    public bool ShowOnStartMenu
    {
      get
      {
        return ShowOnStartMenuKey[this];
      }
      set
      {
        ShowOnStartMenuKey[this] = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the application can be shown on the start menu.
    /// </summary>
    private bool ShowOnStartMenuCurrent
    {
      get
      {
        return ShowOnStartMenuCurrentKey[this];
      }
      set
      {
        ShowOnStartMenuCurrentKey[this] = value;
      }
    }

    /// <summary>
    /// Gets the start menu application registry path.
    /// </summary>
    protected virtual string StartMenuApplicationPath
    {
      get
      {
        return Path.Combine(StartMenuApplicationRootPath, Experience.Current.AppID.ToString("B").ToUpper());
      }
    }

    /// <summary>
    /// Gets the start menu category registry path.
    /// </summary>
    protected virtual string StartMenuCategoryPath
    {
      get
      {
        return Path.Combine(StartMenuCategoryRootPath, StartMenuCategory);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the name on the start menu entry should be in lower case.
    /// </summary>
    public bool StartMenuItemsInLowerCase
    {
      get
      {
        return StartMenuItemsInLowerCaseKey[this];
      }
      set
      {
        StartMenuItemsInLowerCaseKey[this] = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the name on the current start menu entry should be in lower case.
    /// </summary>
    private bool StartMenuItemsInLowerCaseCurrent
    {
      get
      {
        return StartMenuItemsInLowerCaseCurrentKey[this];
      }
      set
      {
        StartMenuItemsInLowerCaseCurrentKey[this] = value;
      }
    }

    /// <summary>
    /// Gets the caption to use if no custom start menu caption is present.
    /// </summary>
    protected virtual string StartMenuCaption
    {
      get
      {
        return Experience.Current.AppName;
      }
    }

    /// <summary>
    /// Gets the category the application appears underneath if no custom start menu category is present.
    /// </summary>
    protected virtual string StartMenuCategory
    {
      get
      {
        return Experience.Current.AppName;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether overscan compensation is being used.
    /// </summary>
    public bool OverscanCompensation
    {
      get
      {
        return Experience.Current.Environment.OverscanCompensation;
      }
      set
      {
        Experience.Current.Environment.OverscanCompensation = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the current overscan compensation is being used.
    /// </summary>
    private bool OverscanCompensationCurrent
    {
      get
      {
        return OverscanCompensationCurrentKey[this];
      }
      set
      {
        OverscanCompensationCurrentKey[this] = value;
      }
    }

    /// <summary>
    /// Confirms back on the settings UI.
    /// </summary>
    public virtual void ConfirmBack()
    {
      string[] options = { Localization.Lookup("General_Yes"), Localization.Lookup("General_No") };

      // The dialog's return value decides the outcome. Only DialogResult 100, the first custom
      // button ("General_Yes" at index 0 of options), saves. Any other result, or no unsaved
      // changes at all, falls through to Undo. The callback delegate is empty because the result
      // is read from the return value.
      if (Changed && Experience.Current.Host.MediaCenterEnvironment.Dialog(
        Localization.Lookup("Settings_SaveChangesPrompt_Prompt"),
        Localization.Lookup("Settings_SaveChangesPrompt_Caption"),
        options,
        0,        // no timeout
        true,     // modal
        null,     // no image
        delegate(DialogResult result)
        {
        }) == (DialogResult)100) // first custom button (yes)
      {
        // Busy is pushed before the idle callback and popped in its finally block, so every push
        // has a matching pop even if Save or Undo throws. UnconfirmedBack runs after the push and
        // pop, so the back navigation still happens when saving or reverting fails.
        Experience.Current.PushBusy();
        Experience.Current.ExecuteOnIdle(delegate()
        {
          try
          {
            Save();
          }
          finally
          {
            Experience.Current.PopBusy();
            Experience.Current.History.UnconfirmedBack();
          }
        });
      }
      else
      {
        // This path runs both when the user declines and when nothing changed. Undo only reloads
        // when Changed is true, so with no changes this step only navigates back.
        Experience.Current.PushBusy();
        Experience.Current.ExecuteOnIdle(delegate()
        {
          try
          {
            Undo();
          }
          finally
          {
            Experience.Current.PopBusy();
            Experience.Current.History.UnconfirmedBack();
          }
        });
      }
    }

    /// <summary>
    /// Loads the settings that depend on the remote services.
    /// </summary>
    private void LoadAsyncSettings()
    {
      // Every value starts as false. Any service that is missing, or any exception, therefore
      // leaves the feature off or unavailable rather than enabled.
      bool autoUpdateAvailable = false;
      bool autoUpdateCurrent = false;
      bool showOnStartAvailable = false;

      if (Experience.UseAutomaticUpdateService)
      {
        // establish auto update
        autoUpdateAvailable = RegisteredProducts.IsServiceAvailable;
        try
        {
          if (autoUpdateAvailable && RegisteredProducts.IsProductInstalled(Experience.Current.AppID))
          {
            if (RegisteredProducts.IsProductConfigured(Experience.Current.AppID))
            {
              IRegisteredProduct product = RegisteredProducts.GetProduct(Experience.Current.AppID);
              // Automatic update counts as on only when check, download and upgrade are all
              // enabled. Save writes all three from the single AutomaticUpdate flag.
              autoUpdateCurrent = product.AutomaticCheck && product.AutomaticDownload && product.AutomaticUpgrade;
            }
          }
        }
        catch (Exception exception)
        {
          Debug("Error loading automatic update configuration", exception);
        }
      }

      // establish start menu show
      showOnStartAvailable = LocalMachineRegistryWriter.IsServiceAvailable;

      // Properties are only written back on the application thread. AutomaticUpdate and
      // AutomaticUpdateCurrent get the same value, so loading alone never makes Changed report the
      // update setting as different.
      Experience.ExecuteOnApplicationThread(delegate()
      {
        AutomaticUpdate = autoUpdateCurrent;
        AutomaticUpdateCurrent = autoUpdateCurrent;
        AutomaticUpdateAvailable = autoUpdateAvailable;
        ShowOnStartMenuAvailable = showOnStartAvailable;
      });
    }

    /// <summary>
    /// Loads the experience settings.
    /// </summary>
    public void Load()
    {
      Debug("-- LOAD SETTINGS --");
      Experience.Current.PushBusy();
      try
      {
        // These flags are reset to false before the worker starts. The UI therefore shows both
        // features as unavailable until LoadAsyncSettings posts the real values back on the
        // application thread.
        AutomaticUpdateAvailable = false;
        ShowOnStartMenuAvailable = false;
        // The remote service checks run on a worker thread so Load does not wait on them. Their
        // results can arrive after Load returns, and they then overwrite AutomaticUpdate and
        // AutomaticUpdateCurrent.
        Experience.ExecuteOnWorkerThread(delegate()
        {
          LoadAsyncSettings();
        });

        // local settings
        using (Node registryNode = RegistryNode.Create(Registry.CurrentUser, RegistryPath, false))
        {
          // When no value is stored, background animation defaults to on for console sessions and
          // off otherwise.
          AnimateBackgroundCurrent = (bool)registryNode.GetAttribute("AnimateBackground", Experience.Current.Environment.IsConsole);
          OverscanCompensationCurrent = (bool)registryNode.GetAttribute("OverscanCompensation", false);
          OnLocalLoad(registryNode);
        }

        // read all shared settings
        if (File.Exists(SharedSettingsFilename))
        {
          using (Node sharedNode = XNode.Load(SharedSettingsFilename))
          {
            DebugTrace = (bool)sharedNode.GetAttribute("DebugTrace", false);
            // Enum.Parse throws if the file holds a name that is not a TranslatableLanguage
            // member. That exception leaves Load through the finally block, with busy popped but
            // the remaining values not set.
            LanguageCurrent = (TranslatableLanguage)Enum.Parse(typeof(TranslatableLanguage), (string)sharedNode.GetAttribute("Language", "English"));
            ShowOnStartMenuCurrent = (bool)sharedNode.GetAttribute("ShowOnStartMenu", false);
            StartMenuItemsInLowerCaseCurrent = (bool)sharedNode.GetAttribute("StartMenuItemsInLowerCase", true);
            OnSharedLoad(sharedNode);
          }
        }
        else
        {
          // When no shared file exists, the values are the load defaults above. DebugTrace and
          // LanguageCurrent are not set on this path and keep their earlier values.
          ShowOnStartMenuCurrent = false;
          StartMenuItemsInLowerCaseCurrent = true;
          using (XNode sharedNode = XNode.Create("Settings"))
          {
            Debug("-- CREATING DEFAULT SHARED SETTINGS FILE --");
            if (!Directory.Exists(Path.GetDirectoryName(SharedSettingsFilename)))
            {
              Directory.CreateDirectory(Path.GetDirectoryName(SharedSettingsFilename));
            }
            // An empty "Settings" file is written, so later loads take the read branch and fall
            // back to the attribute defaults.
            sharedNode.Save(SharedSettingsFilename);
            OnSharedLoad(sharedNode);
          }
        }

        Debug("-- DEBUG TRACE: {0} --", DebugTrace);

        // edit values
        AnimateBackground = AnimateBackgroundCurrent;
        AutomaticUpdate = AutomaticUpdateCurrent;
        Localization.Language = Localization.LookupLanguage(LanguageCurrent);
        ShowOnStartMenu = ShowOnStartMenuCurrent;
        StartMenuItemsInLowerCase = StartMenuItemsInLowerCaseCurrent;
        OverscanCompensation = OverscanCompensationCurrent;

        // additional settings
        Experience.Current.Background.Animate = AnimateBackground;
        Experience.Current.Environment.OverscanCompensation = OverscanCompensation;
      }
      finally
      {
        Experience.Current.PopBusy();
      }
      Debug("-- LOAD SETTINGS COMPLETE --");
    }

    /// <summary>
    /// Loads a single local setting, used for recording application state.
    /// </summary>
    /// <param name="name">The name of the setting.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>The setting value.</returns>
    public Coercible LoadLocalSetting(string name, Coercible defaultValue)
    {
      try
      {
        using (Node registryNode = RegistryNode.Create(Registry.CurrentUser, RegistryPath, false))
        {
          // Any failure returns defaultValue instead of throwing. A missing key therefore behaves
          // the same as an unset value.
          return registryNode.GetAttribute(name, defaultValue);
        }
      }
      catch (Exception exception)
      {
        Debug(string.Format("Could not load setting: {0}", name), exception);
        return defaultValue;
      }
    }

    /// <summary>
    /// Called when the settings are being loaded.
    /// </summary>
    /// <param name="node">The local settings node.</param>
    protected virtual void OnLocalLoad(Node node)
    {
    }

    /// <summary>
    /// Called when the settings are being saved.
    /// </summary>
    /// <param name="node">The local settings node.</param>
    protected virtual void OnLocalSave(Node node)
    {
    }

    /// <summary>
    /// Called when a property is changed.
    /// </summary>
    /// <param name="property">The name of the changed property.</param>
    protected override void OnPropertyChanged(string property)
    {
      base.OnPropertyChanged(property);
      switch (property)
      {
        case "DebugTrace":
          // Any change to the DebugTrace property opens or closes the trace file. Setting it
          // during Load therefore applies immediately.
          UpdateDebugTrace();
          break;
      }
    }

    /// <summary>
    /// This function is called from the main experience to inform the settings of the 
    /// UI ready state.
    /// </summary>
    internal void OnReady()
    {
      // These handlers forward changes made outside this class, so bindings on AnimateBackground
      // and OverscanCompensation refresh. They are attached in OnReady, not in the constructor,
      // and nothing here detaches them.
      Experience.Current.Background.PropertyChanged += new PropertyChangedEventHandler(Background_PropertyChanged);
      Experience.Current.Environment.PropertyChanged += new PropertyChangedEventHandler(Environment_PropertyChanged);
    }

    /// <summary>
    /// Called when the settings are being loaded.
    /// </summary>
    /// <param name="node">The shared settings node.</param>
    protected virtual void OnSharedLoad(Node node)
    {
    }

    /// <summary>
    /// Called when the settings are being saved.
    /// </summary>
    /// <param name="node">The shared settings node.</param>
    protected virtual void OnSharedSave(Node node)
    {
    }

    /// <summary>
    /// Gets the registry path to the shared settings.
    /// </summary>
    public virtual string RegistryPath
    {
      get
      {
        return string.Format(@"SOFTWARE\{0}\{1}", Experience.Current.AppCompany, Experience.Current.AppName);
      }
    }

    /// <summary>
    /// Saves the settings to the registry.
    /// </summary>
    public void Save()
    {
      Debug("-- SAVE SETTINGS --");
      Experience.Current.PushBusy();
      Experience.Current.ExecuteOnIdle(delegate()
      {
        try
        {
          // write local settings
          using (Node registryNode = RegistryNode.Create(Registry.CurrentUser, RegistryPath, true))
          {
            registryNode.Attributes["AnimateBackground"] = AnimateBackground;
            registryNode.Attributes["OverscanCompensation"] = OverscanCompensation;
            OnLocalSave(registryNode);
          }

          // write shared settings
          using (XNode sharedNode = XNode.Create("Settings"))
          {
            sharedNode.Attributes["DebugTrace"] = DebugTrace;
            sharedNode.Attributes["Language"] = Localization.Language.Language.ToString();
            sharedNode.Attributes["ShowOnStartMenu"] = ShowOnStartMenu;
            sharedNode.Attributes["StartMenuItemsInLowerCase"] = StartMenuItemsInLowerCase;

            if (!Directory.Exists(Path.GetDirectoryName(SharedSettingsFilename)))
            {
              Debug("-- CREATING SHARED SETTINGS FOLDER --");
              Directory.CreateDirectory(Path.GetDirectoryName(SharedSettingsFilename));
            }
            // Subclass attributes are added before the file is written, so they are persisted
            // together with the base values.
            OnSharedSave(sharedNode);
            sharedNode.Save(SharedSettingsFilename);
          }

          // apply shared settings
          if (LocalMachineRegistryWriter.IsServiceAvailable)
          {
            try
            {
              // register the application on the start menu
              using (RegistryKey applicationRootKey = LocalMachineRegistryWriter.GetKey(StartMenuApplicationRootPath))
              {
                using (RegistryKey applicationKey = applicationRootKey.CreateSubKey(Experience.Current.AppID.ToString("B").ToUpper()))
                {
                  applicationKey.SetValue(@"Category", StartMenuCategory, RegistryValueKind.String);
                  applicationKey.SetValue(@"OnStartMenu", ShowOnStartMenu.ToString(), RegistryValueKind.String);
                  applicationKey.SetValue(@"TimeStamp", 0, RegistryValueKind.DWord);
                  applicationKey.SetValue(@"Title", Localization.LookupOrTranslate(StartMenuCaption), RegistryValueKind.String);
                }
              }
            }
            catch (Exception exception)
            {
              Debug("Error ensuring start menu category", exception);
            }
          }

          // notify the media center
          Experience.Current.Environment.NotifyApplicationChanges();

          // establish automatic update
          if (Experience.UseAutomaticUpdateService)
          {
            try
            {
              if (RegisteredProducts.IsServiceAvailable)
              {
                // The single AutomaticUpdate flag sets check, download and upgrade together, which
                // mirrors the AND test in LoadAsyncSettings.
                RegisteredProducts.ConfigureProduct(
                   Experience.Current.AppID,
                   AutomaticUpdate,
                   AutomaticUpdate,
                   AutomaticUpdate);
              }
            }
            catch (Exception exception)
            {
              Debug("Error saving automatic update configuration", exception);
            }
          }

          Debug("-- SAVE SETTINGS COMPLETE --");
        }
        catch (Exception exception)
        {
          Debug("-- ERROR SAVING SETTINGS --", exception);
        }
        finally
        {
          // Save returns before the work runs, because the work is queued for idle. Busy stays
          // pushed until the queued work finishes, even on error.
          Experience.Current.PopBusy();
        }
      });
    }

    /// <summary>
    /// Saves a single local setting, used for recording application state.
    /// </summary>
    /// <param name="name">The name of the setting.</param>
    /// <param name="value">The setting value.</param>
    public void SaveLocalSetting(string name, Coercible value)
    {
      try
      {
        using (Node registryNode = RegistryNode.Create(Registry.CurrentUser, RegistryPath, true))
        {
          // Failures are only logged, so callers cannot tell whether the value was stored.
          registryNode.SetAttribute(name, value);
        }
      }
      catch (Exception exception)
      {
        Debug(string.Format("Could not save setting: {0}", name), exception);
      }
    }

    /// <summary>
    /// Updates the debug trace.
    /// </summary>
    private void UpdateDebugTrace()
    {
      if (DebugTrace)
      {
        // close any existing debug file
        if (_traceListener != null)
        {
          System.Diagnostics.Debug.Listeners.Remove(_traceListener);
          _traceListener.Close();
          _traceListener = null;
          Debug("-- DEBUG FILE CLOSED --");
        }

        // create the debug file
        string debugFileName = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), string.Format(@"{0}\{1}\Debug.{2}.log", Experience.Current.AppCompany, Experience.Current.AppName, DateTime.Now.ToString("yyyyMMddHHmmss")));
        try
        {
          Debug("Filename: {0}", debugFileName);
          if (!Directory.Exists(Path.GetDirectoryName(debugFileName)))
          {
            Directory.CreateDirectory(Path.GetDirectoryName(debugFileName));
          }
          _traceListener = new TextWriterTraceListener(debugFileName);
          System.Diagnostics.Debug.Listeners.Add(_traceListener);
          Debug("-- DEBUG FILE CREATED --");
        }
        catch (Exception exception)
        {
          Debug(string.Format("Error creating debug trace file: {0}", debugFileName), exception);
        }
      }
      else
      {
        // close any existing debug file
        if (_traceListener != null)
        {
          System.Diagnostics.Debug.Listeners.Remove(_traceListener);
          _traceListener.Close();
          _traceListener = null;
          Debug("-- DEBUG FILE CLOSED --");
        }
      }
    }

    /// <summary>
    /// Undoes any changes and returns settings to previous state.
    /// </summary>
    public void Undo()
    {
      // Reverting reloads everything from storage, including the asynchronous service values, but
      // only when there are unsaved edits.
      if (Changed) Load();
    }

    /// <summary>
    /// Handles the environment property change event.
    /// </summary>
    /// <param name="sender">The object raising the event.</param>
    /// <param name="property">The name of the changed property.</param>
    private void Environment_PropertyChanged(IPropertyObject sender, string property)
    {
      switch (property)
      {
        case "OverscanCompensation":
          FirePropertyChanged("OverscanCompensation");
          break;
      }
    }

    /// <summary>
    /// Handles the background property change event.
    /// </summary>
    /// <param name="sender">The object raising the event.</param>
    /// <param name="property">The name of the changed property.</param>
    private void Background_PropertyChanged(IPropertyObject sender, string property)
    {
      switch (property)
      {
        case "Animate":
          FirePropertyChanged("AnimateBackground");
          break;
      }
    }
  }
}
