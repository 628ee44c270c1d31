namespace Dalrania.MediaCenter.UI
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using Dalrania.Collections;
  using Microsoft.MediaCenter.Hosting;
  using Microsoft.Win32;

  /// <summary>
  /// What an experience knows of the Media Center it runs in.
  /// </summary>
  public class Environment : VirtualModelItem
  {
    private static readonly PropertyKey<bool> OverscanCompensationKey = new PropertyKey<bool>("OverscanCompensation", false);
    private static readonly MediaCenterVersions _versions = new MediaCenterVersions();
    private readonly Experience _experience;

    public Environment(Experience experience)
    {
      _experience = experience;
    }

    /// <summary>
    /// Known Media Center versions, to compare Version with.
    /// </summary>
    public static MediaCenterVersions Versions
    {
      get { return _versions; }
    }

    /// <summary>
    /// Names of remote control receivers, as KeystrokeParser shapes device names: the part before
    /// the second '#', with '#' turned into '\'.
    /// </summary>
    public static string[] RemoteControlDeviceNames
    {
      get { return new string[] { @"HID\VID_045E&PID_006D", @"HID\IRDEVICE&COL01", @"HID\IRDEVICEV2&COL01" }; }
    }

    /// <summary>
    /// The version of the Media Center API the experience is hosted by.
    /// </summary>
    public Version Version
    {
      get { return typeof(AddInHost).Assembly.GetName().Version; }
    }

    /// <summary>
    /// True on the Media Center console itself, false on an extender, which runs as a remote
    /// session.
    /// </summary>
    public bool IsConsole
    {
      get { return !System.Windows.Forms.SystemInformation.TerminalServerSession; }
    }

    public bool OverscanCompensation
    {
      get { return OverscanCompensationKey[this]; }
      set { OverscanCompensationKey[this] = value; }
    }

    /// <summary>
    /// Tells Media Center that start menu entries changed, through the support service's refresh
    /// program, when the service is installed.
    /// </summary>
    public void NotifyApplicationChanges()
    {
      try
      {
        using (Node service = RegistryNode.Create(Registry.LocalMachine, @"SOFTWARE\Dalrania\Dalrania.MediaCenter.Service", false))
        {
          if (!service.Exists || !service.HasAttribute("InstallPath")) return;
          string program = Path.Combine((string)service.Attributes["InstallPath"], "Dalrania.MediaCenter.RefreshApplications.exe");
          if (File.Exists(program)) Process.Start(program);
        }
      }
      catch (Exception exception)
      {
        Debug("Could not notify application changes", exception);
      }
    }
  }
}
