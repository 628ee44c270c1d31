using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using NET_FW_IP_PROTOCOL_ = NetFwTypeLib.NET_FW_IP_PROTOCOL_;

namespace Dalrania.Windows
{
  public static class Firewall
  {
    private static readonly Guid CLSID_INetFwMgr = new Guid( "{304CE942-6E39-40D8-943A-B913C40C9CD4}");
    private static readonly Guid CLSID_INetFwAuthorizedApplication = new Guid( "{EC9846B3-2762-4A6B-A214-6ACB603462D2}");
    private static readonly Guid CLSID_INetFwOpenPort = new Guid( "{0CA545C6-37AD-4A6C-BF92-9F7610067EF5}");
    private static readonly string DefaultApplicationName = Process.GetCurrentProcess().ProcessName;
    /// <summary>
    /// Captured once when the type initializes, so every later call uses the image path of the
    /// process that loaded this class.
    /// </summary>
    private static readonly string DefaultApplicationProcessImageFilename = Process.GetCurrentProcess().MainModule.FileName;
    private static readonly IList<int> Empty = new List<int>().AsReadOnly();

    private static T Acquire<T>( Guid clsid )
    {
      return (T) Activator.CreateInstance( Type.GetTypeFromCLSID( clsid ) );
    }

    /// <summary>
    /// Thrown only to stop EachComItem early. It is caught there and never reaches callers of the
    /// public methods.
    /// </summary>
    private class EachComItemBreak : Exception
    {}

    private static void EachComItem<T>( IEnumerable comEnumerable, Void<T> itemDelegate )
    {
      try
      {
        // A delegate that throws EachComItemBreak ends the walk early and skips the Release below
        // for that item, so ownership of that item passes to the delegate's caller. Any other
        // exception propagates, and the current item is not released here.
        foreach( T comItem in comEnumerable )
        {
          itemDelegate( comItem );
          Release( comItem );
        }
      }
      catch( EachComItemBreak )
      {}
    }

    private static void Nullify<T>( ref T comObject )
    {
      Release( comObject );
      comObject = default( T );
    }

    private static void Release<T>( T comObject )
    {
      if( comObject == null ) return;
      Marshal.ReleaseComObject( comObject );
    }

    private static string NET_FW_IP_PROTOCOL_ToString( NET_FW_IP_PROTOCOL_ protocol )
    {
      switch( protocol )
      {
        case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY:
          return "ANY";

        case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP:
          return "TCP";

        case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP:
          return "UDP";

        default:
          return "UNK";
      }
    }

    /// <summary>Adds an application to the Windows Firewall authorized applications list.</summary>
    public static void AddApplication( string applicationName, string applicationProcessImageFilename )
    {
      NetFwTypeLib.INetFwAuthorizedApplication application = null;

      Console.WriteLine( "Adding Application: {0} ({1})", applicationName, applicationProcessImageFilename );
      try
      {
        WithAuthorizedApplications( delegate( NetFwTypeLib.INetFwAuthorizedApplications authorizedApplications )
        {
          EachComItem<NetFwTypeLib.INetFwAuthorizedApplication>( authorizedApplications, delegate( NetFwTypeLib.INetFwAuthorizedApplication authorizedApplication )
          {
            // Matching is by exact, case-sensitive string equality on the image path. The same
            // file written with different casing or separators counts as a new entry.
            if( authorizedApplication.ProcessImageFileName == applicationProcessImageFilename )
            {
              // One image path may be registered under only one name. Reusing the path with
              // another name throws, and the existing entry is left unchanged; the finally block
              // below releases it.
              if( authorizedApplication.Name != applicationName )
              {
                application = authorizedApplication;
                throw new Exception( "This application name is being used by another process image: " + applicationProcessImageFilename + " as '" + authorizedApplication.Name + "'" );
              }
              Console.WriteLine( "\tAlready added." );
              // Keeping the found item and breaking out hands its release to the finally block
              // below instead of to EachComItem.
              application = authorizedApplication;
              throw new EachComItemBreak();
            }
            // Non-matching items are released by EachComItem after the delegate returns.
          } );
          // Runs only when the walk finished without a match, so an entry that already exists is
          // never added a second time.
          if( application == null )
          {
            application = Acquire<NetFwTypeLib.INetFwAuthorizedApplication>( CLSID_INetFwAuthorizedApplication );
            application.Name = applicationName;
            application.ProcessImageFileName = applicationProcessImageFilename;
            authorizedApplications.Add( application );
            Console.WriteLine( "\tAdded." );
          }
        } );
      }
      finally
      {
        // This releases either the matched entry or the newly created one. It is a no-op if
        // nothing was assigned.
        Nullify( ref application );
      }
    }

    /// <summary>Adds the currently executing application to the Windows Firewall authorized applications list.</summary>
    public static void AddExecutingApplication()
    {
      AddApplication( DefaultApplicationName, DefaultApplicationProcessImageFilename );
    }

    /// <summary>Obtains the authorized application descriptions.</summary>
    /// <returns>Application descriptions that have been added by <see cref="AddApplication(System.String,System.String)"/> or an equivalent routine.</returns>
    public static IList<string> GetAuthorizedApplicationDescriptions()
    {
      var authorizedApplicationDescriptions = new List<string>();
      WithAuthorizedApplications( delegate( NetFwTypeLib.INetFwAuthorizedApplications authorizedApplications )
      {
        EachComItem<NetFwTypeLib.INetFwAuthorizedApplication>( authorizedApplications, delegate( NetFwTypeLib.INetFwAuthorizedApplication authorizedApplication )
        {
          authorizedApplicationDescriptions.Add( "[" + (authorizedApplication.Enabled ? "X" : " ") + "] " + authorizedApplication.Name + " (" + authorizedApplication.ProcessImageFileName + ")" );
        } );
      } );
      return authorizedApplicationDescriptions.AsReadOnly();
    }

    /// <summary>Obtains the globally open port descriptions.</summary>
    /// <returns>Port descriptions that have been opened by <see cref="OpenPorts(string,int[],int[])"/> or an equivalent routine.</returns>
    public static IList<string> GetGloballyOpenPortDescriptions()
    {
      var ports = new List<string>();
      WithGloballyOpenPorts( delegate( NetFwTypeLib.INetFwOpenPorts openPorts )
      {
        EachComItem<NetFwTypeLib.INetFwOpenPort>( openPorts, delegate( NetFwTypeLib.INetFwOpenPort openPort )
        {
          ports.Add( string.Format( "[{0}] {1,5} {2} - {3}", openPort.Enabled ? "X" : " ", openPort.Port, NET_FW_IP_PROTOCOL_ToString( openPort.Protocol ), openPort.Name ) );
        } );
      } );
      return ports.AsReadOnly();
    }

    /// <summary>Removes an application from the Windows Firewall authorized applications list.</summary>
    public static void RemoveApplication( string applicationProcessImageFilename )
    {
      NetFwTypeLib.INetFwAuthorizedApplication application = null;

      Console.WriteLine( "Removing Application: {0}", applicationProcessImageFilename );
      try
      {
        WithAuthorizedApplications( delegate( NetFwTypeLib.INetFwAuthorizedApplications authorizedApplications )
        {
          EachComItem<NetFwTypeLib.INetFwAuthorizedApplication>( authorizedApplications, delegate( NetFwTypeLib.INetFwAuthorizedApplication authorizedApplication )
          {
            if( authorizedApplication.ProcessImageFileName == applicationProcessImageFilename )
            {
              // The matched entry is kept only to record that a match was found. The removal
              // itself goes by path.
              application = authorizedApplication;
              throw new EachComItemBreak();
            }
          } );
          if( application != null )
          {
            // The authorized-applications list is keyed by image path, so the name does not matter
            // for removal.
            authorizedApplications.Remove( applicationProcessImageFilename );
            Console.WriteLine( "\tRemoved." );
          }
          else
          {
            Console.WriteLine( "\tDidn't exist." );
          }
        } );
      }
      finally
      {
        Nullify( ref application );
      }
    }

    /// <summary>Removes the currently executing application from the Windows Firewall authorized applications list.</summary>
    public static void RemoveExecutingApplication()
    {
      RemoveApplication( DefaultApplicationProcessImageFilename );
    }

    /// <summary>Opens networking ports in both TCP and UDP which will be listed under the currently executing application.</summary>
    /// <param name="ports">The list of ports to open up.</param>
    /// <remarks>This is suitable for the case when you are using a single port for both TCP and UDP.</remarks>
    public static void OpenAnyPorts( params int[] ports )
    {
      OpenPorts( DefaultApplicationName, ports, ports );
    }

    /// <summary>Opens networking ports in TCP which will be listed under the currently executing application.</summary>
    /// <param name="ports">The list of ports to open up.</param>
    public static void OpenTcpPorts( params int[] ports )
    {
      OpenPorts( DefaultApplicationName, ports, new int[0] );
    }

    /// <summary>Opens networking ports in UDP which will be listed under the currently executing application.</summary>
    /// <param name="ports">The list of ports to open up.</param>
    public static void OpenUdpPorts( params int[] ports )
    {
      OpenPorts( DefaultApplicationName, new int[0], ports );
    }

    /// <summary>Closes networking ports in both TCP and UDP for all applications.</summary>
    /// <param name="ports">The list of ports to close.</param>
    /// <remarks>This is suitable for the case when you are using a single port for both TCP and UDP.</remarks>
    public static void CloseAnyPorts( params int[] ports )
    {
      ClosePorts( DefaultApplicationName, ports, ports );
    }

    /// <summary>Closes networking ports in TCP for all applications.</summary>
    /// <param name="ports">The list of ports to close.</param>
    public static void CloseTcpPorts( params int[] ports )
    {
      ClosePorts( DefaultApplicationName, ports, new int[0] );
    }

    /// <summary>Closes networking ports in UDP for all applications.</summary>
    /// <param name="ports">The list of ports to close.</param>
    public static void CloseUdpPorts( params int[] ports )
    {
      ClosePorts( DefaultApplicationName, new int[0], ports );
    }

    private static void OpenPort( NetFwTypeLib.INetFwOpenPorts globallyOpenPorts, int port, NET_FW_IP_PROTOCOL_ protocol, string portDescription )
    {
      // ANY is never stored as one entry. It becomes two entries, TCP and UDP, under the same
      // description.
      if( protocol == NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY )
      {
        OpenPort( globallyOpenPorts, port, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP, portDescription );
        OpenPort( globallyOpenPorts, port, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP, portDescription );
        return;
      }

      Console.WriteLine( string.Format( "\tOpening: {0,5} {1} - {2}", port, NET_FW_IP_PROTOCOL_ToString( protocol ), portDescription ) );
      NetFwTypeLib.INetFwOpenPort openPort = Acquire<NetFwTypeLib.INetFwOpenPort>( CLSID_INetFwOpenPort );
      openPort.Port = port;
      openPort.Protocol = protocol;
      openPort.Name = portDescription;
      globallyOpenPorts.Add( openPort );
      // The collection holds its own reference once Add returns, so the local wrapper can be
      // released right away.
      Nullify( ref openPort );
    }

    private static void OpenPorts( NetFwTypeLib.INetFwOpenPorts globallyOpenPorts, string portDescription, NET_FW_IP_PROTOCOL_ protocol, IEnumerable<int> ports )
    {
      foreach( int port in ports ) OpenPort( globallyOpenPorts, port, protocol, portDescription );
    }

    private static void ClosePort( NetFwTypeLib.INetFwOpenPorts globallyOpenPorts, int port, NET_FW_IP_PROTOCOL_ protocol, string portDescription )
    {
      Console.WriteLine( string.Format( "\tClosing: {0,5} {1} - {2}", port, NET_FW_IP_PROTOCOL_ToString( protocol ), portDescription ) );
      // Removal is keyed by port and protocol. The description appears only in the console line.
      globallyOpenPorts.Remove( port, protocol );
    }

    private static void ClosePorts( NetFwTypeLib.INetFwOpenPorts globallyOpenPorts, string portDescription, NET_FW_IP_PROTOCOL_ protocol, IEnumerable<int> ports )
    {
      foreach( int port in ports ) ClosePort( globallyOpenPorts, port, protocol, portDescription );
    }

    private static void RemoveIfPresent<T>( IList<T> target, IList<T> required )
    {
      IList<T> removeItems = new List<T>();
      // Matches are collected first and removed afterwards, because removing from a List while it
      // is being enumerated with foreach throws InvalidOperationException.
      foreach( T item in target )
      {
        if( required.Contains( item ) ) removeItems.Add( item );
      }
      foreach( T item in removeItems )
      {
        target.Remove( item );
      }
    }

    private static void RemoveIfNotPresent<T>( IList<T> target, IList<T> required )
    {
      IList<T> removeItems = new List<T>();
      foreach( T item in target )
      {
        if( !required.Contains( item ) ) removeItems.Add( item );
      }
      foreach( T item in removeItems )
      {
        target.Remove( item );
      }
    }

    /// <summary>Closes specific ports for this application.</summary>
    /// <param name="portDescription">The internal port description, used by Windows Firewall.</param>
    /// <param name="tcpPorts">The TCP port to be closed.</param>
    /// <param name="udpPorts">The UDP ports to be closed.</param>
    public static void ClosePorts( string portDescription, int[] tcpPorts, int[] udpPorts )
    {
      // The close lists are fresh copies because ConfigureOpenPorts trims them in place. Empty is
      // safe to pass here since it is read-only and nothing is ever removed from a list that holds
      // no items.
      ConfigureGloballyOpenPorts(
        portDescription,
        Empty,
        Empty,
        new List<int>( tcpPorts ),
        new List<int>( udpPorts )
      );
    }

    /// <summary>Opens specific ports for this application.</summary>
    /// <param name="portDescription">The internal port description, used by Windows Firewall.</param>
    /// <param name="tcpPorts">The TCP ports to be opened.</param>
    /// <param name="udpPorts">The UDP ports to be opened.</param>
    public static void OpenPorts( string portDescription, int[] tcpPorts, int[] udpPorts )
    {
      ConfigureGloballyOpenPorts(
        portDescription,
        new List<int>( tcpPorts ),
        new List<int>( udpPorts ),
        Empty,
        Empty
      );
    }

    /// <summary>
    /// A port stored as ANY counts as open for both TCP and UDP. Protocols other than ANY, TCP and
    /// UDP are ignored. For example, entries 80/TCP and 53/ANY give tcp = {80, 53} and udp = {53}.
    /// </summary>
    private static void GetOpenPortConfiguration( NetFwTypeLib.INetFwOpenPorts openPorts, out IList<int> tcpConfig, out IList<int> udpConfig )
    {
      var buildTcpConfig = new List<int>();
      var buildUdpConfig = new List<int>();

      EachComItem<NetFwTypeLib.INetFwOpenPort>( openPorts, delegate( NetFwTypeLib.INetFwOpenPort openPort )
      {
        int port = openPort.Port;
        switch( openPort.Protocol )
        {
          case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY:
            buildTcpConfig.Add( port );
            buildUdpConfig.Add( port );
            return;

          case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP:
            buildTcpConfig.Add( port );
            return;

          case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP:
            buildUdpConfig.Add( port );
            return;
        }
      } );

      tcpConfig = buildTcpConfig;
      udpConfig = buildUdpConfig;
    }

    /// <summary>
    /// The current state is read inside the same profile session that applies the changes, so the
    /// lists are trimmed against the live collection.
    /// </summary>
    private static void ConfigureGloballyOpenPorts( string portDescription, IList<int> tcpOpen, IList<int> udpOpen, IList<int> tcpClose, IList<int> udpClose )
    {
      WithGloballyOpenPorts( delegate( NetFwTypeLib.INetFwOpenPorts globallyOpenPorts )
      {
        IList<int> tcpConfig;
        IList<int> udpConfig;
        GetOpenPortConfiguration( globallyOpenPorts, out tcpConfig, out udpConfig );

        ConfigureOpenPorts( globallyOpenPorts, portDescription, tcpConfig, udpConfig, tcpOpen, udpOpen, tcpClose, udpClose );
      } );
    }

    private static void ConfigureOpenPorts( NetFwTypeLib.INetFwOpenPorts openPorts, string portDescription, IList<int> tcpConfig, IList<int> udpConfig, IList<int> tcpOpen, IList<int> udpOpen, IList<int> tcpClose, IList<int> udpClose )
    {
      Console.WriteLine( "Configuring Ports:" );

      // Only ports that are currently open are kept for closing. For example, with tcpConfig =
      // {80} and tcpClose = {80, 81}, only 80 is closed.
      RemoveIfNotPresent( tcpClose, tcpConfig );
      RemoveIfNotPresent( udpClose, udpConfig );

      // Ports that are already open are dropped from the open lists, so repeating an open call
      // adds no duplicate entries. These calls modify the caller's lists.
      RemoveIfPresent( tcpOpen, tcpConfig );
      RemoveIfPresent( udpOpen, udpConfig );

      // This only reports the case. The close and open calls below still run, but over empty
      // lists, so they do nothing.
      if( tcpOpen.Count + tcpClose.Count + udpOpen.Count + udpClose.Count == 0 )
      {
        Console.WriteLine( "\tNo port changes required." );
      }

      // All closes run before any opens. A port named in both lists that is already open is closed
      // and not reopened, because it was dropped from the open list above.
      ClosePorts( openPorts, portDescription, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP, tcpClose );
      ClosePorts( openPorts, portDescription, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP, udpClose );
      OpenPorts( openPorts, portDescription, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP, tcpOpen );
      OpenPorts( openPorts, portDescription, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP, udpOpen );
    }

    private static void WithAuthorizedApplications( Void<NetFwTypeLib.INetFwAuthorizedApplications> authorizedApplicationsDelegate )
    {
      NetFwTypeLib.INetFwAuthorizedApplications authorizedApplications = null;
      try
      {
        WithCurrentProfile( delegate( NetFwTypeLib.INetFwProfile currentProfile )
        {
          authorizedApplications = currentProfile.AuthorizedApplications;
          authorizedApplicationsDelegate( authorizedApplications );
        } );
      }
      finally
      {
        Nullify( ref authorizedApplications );
      }
    }

    /// <summary>
    /// Every wrapper obtained here is released in the finally block, even if the delegate throws.
    /// The profile is never handed out past the delegate call.
    /// </summary>
    private static void WithCurrentProfile( Void<NetFwTypeLib.INetFwProfile> currentProfileDelegate )
    {
      NetFwTypeLib.INetFwMgr manager = null;
      NetFwTypeLib.INetFwPolicy policy = null;
      NetFwTypeLib.INetFwProfile currentProfile = null;
      try
      {
        manager = Acquire<NetFwTypeLib.INetFwMgr>( CLSID_INetFwMgr );
        policy = manager.LocalPolicy;
        currentProfile = policy.CurrentProfile;

        currentProfileDelegate( currentProfile );
      }
      finally
      {
        // Released in reverse order of acquisition: profile, then policy, then manager.
        Nullify( ref currentProfile );
        Nullify( ref policy );
        Nullify( ref manager );
      }
    }

    private static void WithGloballyOpenPorts( Void<NetFwTypeLib.INetFwOpenPorts> globallyOpenPortsDelegate )
    {
      NetFwTypeLib.INetFwOpenPorts globallyOpenPorts = null;
      try
      {
        WithCurrentProfile( delegate( NetFwTypeLib.INetFwProfile currentProfile )
        {
          // Assigned inside the callback so the outer finally can release it after the profile
          // itself has been released.
          globallyOpenPorts = currentProfile.GloballyOpenPorts;
          globallyOpenPortsDelegate( globallyOpenPorts );
        } );
      }
      finally
      {
        Nullify( ref globallyOpenPorts );
      }
    }

    /// <summary>
    /// Local equivalent of Action&lt;T&gt;, used for all COM callbacks in this class.
    /// </summary>
    private delegate void Void<T>( T argument );
  }
}
