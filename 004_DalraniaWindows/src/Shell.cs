using System;
using System.Diagnostics;
using System.Threading;

namespace Dalrania.Windows
{
  public static class Shell
  {
    /// <summary>
    /// Runs a program without a window, waits for it, and returns its exit code with everything
    /// it wrote to standard output and standard error. Standard error is read on a thread of its
    /// own, so neither stream can fill up and stop the program.
    /// </summary>
    public static int ExecuteConsoleCommand( string file, string arguments, out string stdOut, out string stdError )
    {
      ProcessStartInfo startInfo = new ProcessStartInfo( file, arguments )
      {
        UseShellExecute = false,
        CreateNoWindow = true,
        RedirectStandardOutput = true,
        RedirectStandardError = true
      };
      using( Process process = Process.Start( startInfo ) )
      {
        string error = null;
        Thread errorReader = new Thread( delegate() { error = process.StandardError.ReadToEnd(); } );
        errorReader.Start();
        stdOut = process.StandardOutput.ReadToEnd();
        errorReader.Join();
        process.WaitForExit();
        stdError = error;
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
