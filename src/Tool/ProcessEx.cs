using System;
using System.Diagnostics;
using Autorun.Tool.Logging;

namespace Autorun.Tool
{
    /// <summary>
    /// Starts processes in ways that Process.Start alone does not offer.
    /// </summary>
    class ProcessEx
    {
        /// <summary>
        /// Starts the exe as the logged-on user rather than as the elevated setup: a one-time task
        /// of the Windows Task Scheduler is created, run and deleted. A failure is logged, not
        /// thrown.
        /// </summary>
        public void LaunchExeWithTaskScheduler(string path, string taskName, string arguments, bool limited)
        {
            Log.WriteInfo("ProcessEx.LaunchExeWithTaskScheduler start. '{0}' '{1}' '{2}' {3}", path, taskName, arguments, limited);
            try
            {
                string taskRun = string.Format("\\\"{0}\\\" {1}", path, arguments).TrimEnd();
                RunSchtasks(string.Format("/create /tn \"{0}\" /tr \"{1}\" /sc once /st 00:00 /rl {2} /f",
                    taskName, taskRun, limited ? "LIMITED" : "HIGHEST"));
                RunSchtasks(string.Format("/run /tn \"{0}\"", taskName));
                RunSchtasks(string.Format("/delete /tn \"{0}\" /f", taskName));
            }
            catch (Exception ex)
            {
                Log.WriteError(ex);
            }
            Log.WriteInfo("ProcessEx.LaunchExeWithTaskScheduler end.");
        }

        private void RunSchtasks(string arguments)
        {
            Log.WriteInfo("schtasks {0}", arguments);
            using (Process schtasks = new Process())
            {
                schtasks.StartInfo.FileName = "schtasks";
                schtasks.StartInfo.Arguments = arguments;
                schtasks.StartInfo.UseShellExecute = false;
                schtasks.StartInfo.CreateNoWindow = true;
                schtasks.Start();
                schtasks.WaitForExit();
                Log.WriteInfo("schtasks exit code: {0}", schtasks.ExitCode);
            }
        }
    }
}
