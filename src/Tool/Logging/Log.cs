/*
 * Appends timestamped, level-tagged lines to a log file in the temp folder and echoes each line to
 * Trace. All writes and Clean share one lock, so threads in this process take turns on the file.
 * Errors while opening or writing the file are swallowed.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace Autorun.Tool.Logging
{
    static class Log
    {
        enum LOGLEVEL
        {
            INFO, WARNING, ERROR
        }

        private static readonly object _loglocker = new object();
        /// <summary>
        /// The file is named after the executing assembly; an assembly named Autorun logs to
        /// Autorun.log in the user's temp folder.
        /// </summary>
        private static readonly string LogFileName = Path.Combine(
            Path.GetTempPath(),
            string.Format("{0}.log", Assembly.GetExecutingAssembly().GetName().Name));

        private static string LogLevel(LOGLEVEL level)
        {
            // Note: 3 levels of log are used: Error(-E-), Warning(-W-), Info(-I-), use the following style for better parsing
            switch (level)
            {
                case LOGLEVEL.ERROR: return "-E-";
                case LOGLEVEL.WARNING: return "-W-";
                default: return "-I-";
            }
        }

        //-------------------------------------------------------------------------------------------------------------------
        public static void WriteInfo(string format, params object[] args)
        {
            // The message always passes through string.Format. Literal braces must therefore be
            // doubled, and a placeholder without a matching argument throws here, before the
            // guarded write.
            WriteLine(LOGLEVEL.INFO, string.Format(format, args));
        }
        //-------------------------------------------------------------------------------------------------------------------
        public static void WriteError(Exception ex)
        {
            // A null InnerException formats as an empty string; a non-null one appears as its
            // ToString text.
            WriteError("Exception source: '{0}'. Exception message: '{1}'. Inner Exception: '{2}'", 
                ex.Source, ex.Message, ex.InnerException);
        }

        public static void WriteError(string format, params object[] args)
        {
            WriteLine(LOGLEVEL.ERROR, string.Format(format, args));
        }

        public static void WriteWarning(string format, params object[] args)
        {
            WriteLine(LOGLEVEL.WARNING, string.Format(format, args));
        }

        //-------------------------------------------------------------------------------------------------------------------

        static void WriteLine(LOGLEVEL level, string message)
        {
            // this is multithreaded method accesing to file, need to use locking mechanism to prevent
            // (System.IO.IOException) "The process cannot access the file because it is being used by another process."
            lock (_loglocker)
            {
                try
                { 
                    // The thread id is padded to 10 characters so the columns line up. A line
                    // looks like "7         > <short date> 14:03:05.123 -I- message", and the date
                    // part follows the current culture.
                    var threadID = Thread.CurrentThread.ManagedThreadId;
                    // The file is opened and closed for each line, so every entry reaches disk
                    // right away rather than waiting in a long-lived writer.
                    using (StreamWriter w = File.AppendText(LogFileName))
                    {
                        string msg = String.Format(
                                "{0}> {1} {2}: {3} {4}",
                                string.Format("{0}", threadID).PadRight(10),
                                DateTime.Now.ToShortDateString(), DateTime.Now.ToString("HH:mm:ss.fff"),
                                LogLevel(level), message
                                );
                        w.WriteLine(msg);
                        w.Flush();

                        Trace.WriteLine(msg);
                    }
                }
                catch { 
                    // ignore it 
                }
            }
        }

        public static void Clean()
        {
            lock(_loglocker)
            {                 
                // Clean takes the same lock, so it cannot delete the file in the middle of a
                // write. Unlike writes, a failing File.Delete is not caught here.
                if (File.Exists(LogFileName))
                {
                    File.Delete(LogFileName);
                }
            }
        }
    }
}
