using System;
using System.Diagnostics;
using System.Text;

namespace Dalrania.Windows
{
  public static class Shell
  {
    /// <summary>
    /// Runs a program without a window, waits for it, and returns its exit code with everything
    /// it wrote to standard output and standard error.
    /// </summary>
    public static int ExecuteConsoleCommand( string file, string arguments, out string stdOut, out string stdError )
    {
      StringBuilder output = new StringBuilder();
      StringBuilder error = new StringBuilder();
      ProcessStartInfo startInfo = new ProcessStartInfo( file, arguments )
      {
        UseShellExecute = false,
        CreateNoWindow = true,
        RedirectStandardOutput = true,
        RedirectStandardError = true
      };
      using( Process process = new Process { StartInfo = startInfo } )
      {
        process.OutputDataReceived += delegate( object sender, DataReceivedEventArgs e ) { if( e.Data != null ) lock( output ) output.AppendLine( e.Data ); };
        process.ErrorDataReceived += delegate( object sender, DataReceivedEventArgs e ) { if( e.Data != null ) lock( error ) error.AppendLine( e.Data ); };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        process.WaitForExit();
        stdOut = output.ToString();
        stdError = error.ToString();
        return process.ExitCode;
      }
    }

    /// <summary>
    /// Starts a program for the person using the machine, from a service running as the local
    /// system, and does not wait for it.
    /// </summary>
    public static void ExecuteProcessFromLocalSystemForCurrentUser( string path, string arguments )
    {
      Process.Start( new ProcessStartInfo( path, arguments ) { UseShellExecute = false } ).Dispose();
    }
  }
}
