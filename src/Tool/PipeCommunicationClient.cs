using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using Autorun.Tool.Logging;

namespace Autorun.Tool
{
    /// <summary>
    /// Reports the progress of a silent run to the program that started it, one line at a time,
    /// over the local named pipe that bears the exe's base name. Without a listener every report
    /// is skipped.
    /// </summary>
    class PipeCommunicationClient
    {
        private NamedPipeClientStream pipe;
        private StreamWriter writer;

        /// <summary>
        /// With connect true, waits at most one second for the listener.
        /// </summary>
        public PipeCommunicationClient(bool connect)
        {
            Log.WriteInfo("PipeCommunicationClient initialization start.");
            if (connect)
            {
                string pipeName = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
                try
                {
                    pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);
                    pipe.Connect(1000);
                    writer = new StreamWriter(pipe);
                }
                catch (Exception ex)
                {
                    Log.WriteWarning("Nobody listens on the pipe '{0}': {1}", pipeName, ex.Message);
                    DisconnectClient();
                }
            }
            Log.WriteInfo("PipeCommunicationClient initialization end.");
        }

        /// <summary>
        /// Writes "STEPS count".
        /// </summary>
        public void SetSteps(int count)
        {
            WriteLine(string.Format("STEPS {0}", count));
        }

        /// <summary>
        /// Writes "PROGRESS step".
        /// </summary>
        public void ReportProgress(int step)
        {
            WriteLine(string.Format("PROGRESS {0}", step));
        }

        /// <summary>
        /// Writes "FINISH".
        /// </summary>
        public void ReportFinish()
        {
            WriteLine("FINISH");
        }

        /// <summary>
        /// Closes the pipe; later reports are skipped.
        /// </summary>
        public void DisconnectClient()
        {
            if (pipe != null)
            {
                pipe.Dispose();
                pipe = null;
                writer = null;
            }
        }

        private void WriteLine(string line)
        {
            if (writer == null)
            {
                return;
            }
            try
            {
                writer.WriteLine(line);
                writer.Flush();
            }
            catch (Exception ex)
            {
                // A listener that went away must not fail the installation.
                Log.WriteWarning("The pipe report '{0}' failed: {1}", line, ex.Message);
                DisconnectClient();
            }
        }
    }
}
