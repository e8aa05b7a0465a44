/*
 * Checks that PipeCommunicationClient writes its lines to a listening pipe server and keeps going
 * without one, and that LaunchExeWithTaskScheduler creates, runs and deletes a task through
 * schtasks, here a shell script found first on PATH that logs its arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Autorun.Tool;
using Xunit;

namespace Autorun.Tests
{
    public class SilentRunAndLaunchTests
    {
        [Fact]
        public void PipeClient_WritesStepsProgressAndFinishToTheListener()
        {
            // The client connects to the pipe named after its exe's base name, so the server uses
            // "Autorun".
            using (NamedPipeServerStream server = new NamedPipeServerStream("Autorun", PipeDirection.In))
            {
                // The wait begins before the client's constructor, which gives up after one
                // second.
                Task connected = server.WaitForConnectionAsync();
                PipeCommunicationClient client = new PipeCommunicationClient(true);
                Assert.True(connected.Wait(5000));

                client.SetSteps(2);
                client.ReportProgress(1);
                client.ReportFinish();
                // Disposing the client's pipe ends the stream, so ReadToEnd returns.
                client.DisconnectClient();

                using (StreamReader reader = new StreamReader(server))
                {
                    // Carriage returns are dropped because WriteLine ends lines with
                    // Environment.NewLine, which differs by platform.
                    Assert.Equal("STEPS 2\nPROGRESS 1\nFINISH\n", reader.ReadToEnd().Replace("\r", ""));
                }
            }
        }

        [Fact]
        public void PipeClient_GoesOnWithoutAListener_AndWhenTheListenerLeaves()
        {
            // No server exists, so Connect times out, the writer stays null and each report is
            // skipped.
            PipeCommunicationClient unconnected = new PipeCommunicationClient(true);
            unconnected.SetSteps(1);
            unconnected.ReportFinish();
            unconnected.DisconnectClient();

            PipeCommunicationClient left;
            using (NamedPipeServerStream server = new NamedPipeServerStream("Autorun", PipeDirection.In))
            {
                Task connected = server.WaitForConnectionAsync();
                left = new PipeCommunicationClient(true);
                Assert.True(connected.Wait(5000));
            }
            // The server is disposed by now; a write that fails is caught in WriteLine, which
            // disconnects, so the test passes as long as nothing throws.
            left.SetSteps(1);
            left.ReportProgress(1);
            left.ReportFinish();
            left.DisconnectClient();
        }

        [Fact]
        public void LaunchExeWithTaskScheduler_CreatesRunsAndDeletesATask()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string calls = Path.Combine(folder, "calls.txt");
            Directory.CreateDirectory(folder);
            // echo joins the arguments it receives with spaces, so the file shows them with the
            // quoting already parsed away.
            File.WriteAllText(Path.Combine(folder, "schtasks"), "#!/bin/sh\necho \"$@\" >> '" + calls + "'\n");
            Process.Start("chmod", "+x " + Path.Combine(folder, "schtasks")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
            try
            {
                new ProcessEx().LaunchExeWithTaskScheduler("/opt/App/app.exe", "App", "-x", true);

                // The run text \"path\" -x arrives as "/opt/App/app.exe" -x, and limited true
                // gives LIMITED.
                Assert.Equal(new[]
                    {
                        "/create /tn App /tr \"/opt/App/app.exe\" -x /sc once /st 00:00 /rl LIMITED /f",
                        "/run /tn App",
                        "/delete /tn App /f"
                    },
                    File.ReadAllLines(calls));
            }
            finally
            {
                // Restored in finally, so a failed assertion leaves neither PATH changed nor the
                // folder behind.
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(folder, true);
            }
        }
    }
}
