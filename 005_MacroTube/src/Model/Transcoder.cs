/*
 * Streams a remote video into a background FFMPEG process and converts it to a DVD-format MPEG
 * file in the temp folder, reporting progress through events. Start launches the process so that
 * it reads from standard input and hooks its standard-error lines. It then spawns a worker thread
 * that downloads SourceUrl and pipes the bytes in. Standard-error lines update the shared
 * _duration and _progressTime fields, which Progress divides, and Progressed fires on each
 * progress line. When the process exits, Completed or Errored is raised according to its exit
 * code.
 */
using System;

using System.Diagnostics;
using System.Globalization;
using System.IO;

using System.Net;
using System.Threading;

using System.Text.RegularExpressions;
using Dalrania;

namespace MacroTube.Model
{
    public class Transcoder
    {
        public event EventHandler Completed;
        public event EventHandler Errored;
        public event EventHandler Progressed;

        private readonly string _sourceUrl;
        /// <summary>
        /// Picked once per instance: a random file name with an .mpg extension in the user's temp
        /// folder, passed to FFMPEG as its output and exposed through OutputPath.
        /// </summary>
        private readonly string _outputPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".mpg");
        /// <summary>
        /// Set from the Duration line FFMPEG prints for its input; stays zero until that line is
        /// parsed.
        /// </summary>
        private TimeSpan _duration = TimeSpan.Zero;
        private TimeSpan _progressTime = TimeSpan.Zero;
        
        internal Transcoder(string sourceUrl)
        {
            this._sourceUrl = sourceUrl;
        }

        public TimeSpan Duration
        {
            get { return _duration; }
        }

        private string FFMPEGPath
        {
            get
            {
                return Path.Combine(View.MacroTubeExperience.Current.Settings.InstallPath, @"FFMPEG\bin\FFMPEG.exe");
            }
        }
        
        public float Progress
        {
            get
            {
                // Fraction of the input converted so far, zero until both a duration and a
                // progress time have been parsed. Example: Duration 00:02:00 (120 s) and a
                // progress line with time=30.0 give 30/120 = 0.25.
                if (Duration != TimeSpan.Zero && ProgressTime != TimeSpan.Zero)
                    return (float)ProgressTime.Ticks / (float)Duration.Ticks;
                else
                    return 0;
            }
        }

        public string OutputPath
        {
            get { return _outputPath; }
        }

        public TimeSpan ProgressTime
        {
            get { return _progressTime; }
        }

        public string SourceUrl
        {
            get { return _sourceUrl; }
        }

        /// <summary>
        /// Matches FFMPEG's periodic status line; group 2 is the elapsed output time in seconds, as
        /// in time=30.0.
        /// </summary>
        private static readonly Regex ProgressRegex = new Regex(
            @"frame=\s*([0-9])+\s+fps=\s*[0-9.]+\s+q=\s*[0-9.]+\s+size=\s*[0-9.]+[a-zA-Z]+\s+time=\s*([0-9.]+)\s+bitrate=\s*[0-9.]+[a-zA-Z/]+",
            RegexOptions.Compiled
        );


        /// <summary>
        /// Matches the input summary line, such as Duration: 00:03:25.50, start: 0.000000, bitrate:
        /// ...; group 1 is the hh:mm:ss.ff value.
        /// </summary>
        private static readonly Regex DurationRegex = new Regex(
            @"Duration:\s+([0-9]+:[0-9]+:[0-9]+\.[0-9]+), start:\s+[0-9]+\.[0-9]+,\s+bitrate:.*",
            RegexOptions.Compiled
        );

        public void Start()
        {
            Process process = new Process();
            // "-i -" makes FFMPEG read its input from standard input, which the download thread
            // below feeds; -y overwrites the output file and -f dvd selects the DVD MPEG
            // container.
            ProcessStartInfo startInfo = new ProcessStartInfo(FFMPEGPath, String.Format(@"-i - -y -sameq -f dvd ""{0}""", OutputPath));

            Log.Emit("Command Line: " + startInfo.FileName + " " + startInfo.Arguments);
            
            startInfo.CreateNoWindow = true;
            // FFMPEG writes its status and duration lines to standard error, so it must be
            // redirected for the line handler below; standard input is redirected so the download
            // can be piped in.
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            // Without this the Exited handler would never run, and neither Completed nor Errored
            // would be raised.
            process.EnableRaisingEvents = true;

            // Runs on a background thread for each standard-error line, and a null line marks the
            // end of the stream. Progress lines are tested first, then the duration line; parse
            // failures are only logged.
            process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs args)
            {
                Log.Emit("Error Data: {0}", args.Data);

                if (args.Data == null)
                    return;

                if (ProgressRegex.IsMatch(args.Data))
                {
                    try
                    {
                        // Seconds are parsed with the invariant culture so the '.' decimal point
                        // reads the same on every locale; "30.0" becomes 30 seconds.
                        _progressTime = TimeSpan.FromSeconds(Double.Parse(ProgressRegex.Replace(args.Data, "$2"), CultureInfo.InvariantCulture));

                        if (Progressed != null)
                            Progressed(this, EventArgs.Empty);
                    }
                    catch (Exception e)
                    {
                        Log.Emit("Error parsing progress", e);
                    }
                }
                else if (DurationRegex.IsMatch(args.Data))
                {
                    try
                    {
                        // For example, "00:03:25.50" parses to 3 minutes 25.5 seconds.
                        _duration = TimeSpan.Parse(DurationRegex.Replace(args.Data, "$1"));
                        Log.Emit("Duration: {0}", Duration);
                    }
                    catch (Exception e)
                    {
                        Log.Emit("Error parsing progress", e);
                    }
                }

                

            };

            // Raised on a background thread after the process ends: exit code 0 raises Completed,
            // and any other code raises Errored.
            process.Exited += delegate(object sender, EventArgs args)
            {
                Log.Emit("--- PROCESS EXITTED ---");
                if (process.ExitCode == 0)
                {
                    if (Completed != null)
                        Completed(this, EventArgs.Empty);
                }
                else
                {
                    if (Errored != null)
                        Errored(this, EventArgs.Empty);
                }
            };

            process.StartInfo = startInfo;
            Log.Emit("Starting transcoder...");
            process.Start();
            // Priority can only be set on a running process, so this must follow Start.
            process.PriorityClass = ProcessPriorityClass.BelowNormal;
            // Asynchronous reading of standard error can only begin after Start; from here on, the
            // handler above receives lines.
            process.BeginErrorReadLine();
            Log.Emit("Transcoder started.");

            // The download runs on its own thread so Start returns at once; writes to FFMPEG's
            // input pipe block this thread whenever FFMPEG falls behind.
            Thread thread = new Thread(
                new ThreadStart(delegate()
                {
                    WebClient client = new WebClient();

                    try
                    {                                                
                        Log.Emit("OPENNING: {0}", SourceUrl);

                        using (Stream source = client.OpenRead(SourceUrl))
                        {
                            
                            foreach (string key in client.ResponseHeaders.Keys)
                            {
                                Log.Emit(String.Format("RESPONSE HEADER: {0}: {1}", key, client.ResponseHeaders[key]));
                            }

                            // Copy buffers
                            byte[] buffer = new byte[0x4000];
                            int bytesRead = -1;
                            // Copies 16 KB chunks until Read returns 0 at the end of the response,
                            // flushing each one so FFMPEG receives the data immediately.
                            while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                process.StandardInput.BaseStream.Write(buffer, 0, bytesRead);
                                process.StandardInput.BaseStream.Flush();
                            }

                            Log.Emit("--- DOWNLOAD COMPLETE ---");
                        }

                        // Closing standard input signals end of input so FFMPEG can finish the
                        // file and exit; WaitForExit keeps this thread alive until it does.
                        process.StandardInput.Close();
                        process.WaitForExit();


                    }
                    catch (Exception e)
                    {
                        Log.Emit("Error Transcoding", e);

                        // The transcoder would wait for the rest of its input: stop it, and its
                        // nonzero exit raises Errored.
                        try
                        {
                            if (!process.HasExited)
                                process.Kill();
                        }
                        catch (InvalidOperationException)
                        {
                            // It exited in the meantime.
                        }
                    }

                    Log.Emit("--- THREAD COMPLETE ---");
                })
            );

            thread.Start();
        }
        
    }
}
