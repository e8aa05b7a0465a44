using System;
using System.Collections.Generic;

namespace Autorun
{
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using Autorun.Configuration;
    using Autorun.Tool;
    using System.Windows;
    using Autorun.Tool.Logging;

    class InstallLauncher
    {
        /// <summary>
        /// The main window supplies the application resources used for localized text, and the
        /// title shown on progress windows.
        /// </summary>
        protected MainWindow MainWindow;
        private Components components;

        /// <summary>
        /// This is to set as the required return code, so this shows if a reboot is needed or not.
        /// </summary>
        public int InstallResult = AutorunReturnCodes.OK;

        /// <summary>
        /// Allows reporting the current installation status.
        /// </summary>
        protected ProgressWindow ProgressWindow = new ProgressWindow();

        /// <summary>
        /// Initializes this class and loads the XML file for configuration the installation.
        /// </summary>
        /// <param name="mainWindow">Reference to the GUI parent window.</param>
        public InstallLauncher(MainWindow mainWindow)
        {
            Log.WriteInfo("InstallLauncher initialization start.");

            // The component list is fixed at construction. Changes to the XML after this point are
            // not seen.
            XmlConfigReader XmlReader = new XmlConfigReader();
            this.components = XmlReader.FillComponents();
            this.MainWindow = mainWindow;
            Log.WriteInfo("InstallLauncher initialization end.");
        }

        #region Installation Settings Check
        /// <summary>
        /// Verifies that at least one component (and file it points) is defined as the MAIN one.
        /// Does not check if a fail during installation can be expected.
        /// </summary>
        /// <returns>True if at least one item is available for installation, false otherwise.</returns>
        public bool IsMainComponentAvailable()
        {
            Log.WriteInfo("InstallLauncher.IsMainComponentAvailable start");
            bool result = false;
            foreach (Autorun.Component component in components.Items)
            {
                // Sources are resolved against the folder holding this executable, not the working
                // directory.
                string currentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (component.Type == Autorun.Component.Types.Main
                    && Components.IsSystemSupported(component)
                    && File.Exists(Path.Combine(currentPath, component.Source)))
                {
                    result = true;
                    break;
                }
            }
            Log.WriteInfo("InstallLauncher.IsMainComponentAvailable end. Return: '{0}'", result);
            return result;
        }

        /// <summary>
        /// Checks all installation settings for all distribution component pointed 
        /// from the configuration file and verifies if any of those need to be installed or repaired.
        /// </summary>
        /// <returns>True if all distribution components already installed.</returns>
        public bool IsAllComponentsInstalled()
        {
            Log.WriteInfo("InstallLauncher.IsAllComponentsInstalled start.");
            bool result = true;

            foreach (Autorun.Component component in components.Items)
            {
                // Hotfixes never make IsAllComponentsInstalled return false, because they carry no
                // installed check.
                if (component.Type == Autorun.Component.Types.Hotfix)
                {
                    Log.WriteInfo("It's a hotfix. No checking needs. {0}", component.ToLog());
                }
                else if (component.Type == Autorun.Component.Types.Prereq 
                         && component.CustomKitExtension == true)
                {
                    Log.WriteInfo("It's a Customization Kit extension. No checking needs. {0}", component.ToLog());
                }
                else if (Components.IsInstallRequired(component))
                {
                    result = false;
                    // One component that still needs installing is enough, so the scan stops
                    // there.
                    break;
                }
            }
            Log.WriteInfo("InstallLauncher.IsAllComponentsInstalled end. Return: '{0}'", result);
            return result;
        }
        #endregion Installation Settings Check

        #region Installation

        /// <summary>
        /// Gradually instals all items (not already installed)
        /// based on the settings defined earlier.
        /// </summary>
        /// <param name="SilentRun">Shows if the run is silent or with GUI.</param>
        /// <returns>AutorunReturnCodes to indicate status of the operation.</returns>

        public int StartInstallation(bool SilentRun, bool repair, bool hideeula)
        {
            Log.WriteInfo("InstallLauncher.StartInstallation start");
            // The result is reset on each run, so a reboot code from an earlier run does not carry
            // over.
            InstallResult = AutorunReturnCodes.OK;

            try
            {
                PipeCommunicationClient pipeClient = null;
                if (SilentRun)
                {
                    pipeClient = new PipeCommunicationClient(true);
                }
                Progressing window = null;
                try
                {
                    if (pipeClient != null)
                    {
                        // Every component counts as a step, including skipped ones, so the
                        // reported progress always reaches the total.
                        pipeClient.SetSteps(components.Items.Count);
                    }
                    int step = 0;
                    foreach (Autorun.Component component in components.Items)
                    {
                        Log.WriteInfo("StartInstallation. The next component is '{0}'.", component.ToLog());
                        // && binds tighter than ||, so this reads as (install and needed) or
                        // (repair and needed). repair selects which of the two checks applies.
                        if (!repair && Autorun.Components.IsInstallRequired(component) ||
                             repair && Autorun.Components.IsRepairRequired(component))
                        {
                            Log.WriteInfo("StartInstallation. We need the component '{0}'.", component.ToLog());
                            string fullSourcePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), component.Source);
                            // The window is reset for each component, so the catch below only
                            // hides the one belonging to the failing installer.
                            window = null;
                            if (!SilentRun && component.ShowProgressWindow)
                            {
                                if (component.WaitForExit == Autorun.Component.WaitForExitModes.YesCheckExitCode ||
                                    component.WaitForExit == Autorun.Component.WaitForExitModes.YesIgnoreExitCode)
                                {
                                    window = new Progressing();
                                    string product = component.DisplayName;
                                    try
                                    {
                                        //just in case we are just able to localize this
                                        product = string.Format((string)MainWindow.m_app.FindResource("String_Installing"), component.DisplayName);
                                    }
                                    catch
                                    {
                                        //if cannot be localized, just use the not localized one.
                                        //not good, but at least something on the screen :(
                                    }
                                    window.ShowWindow(product, MainWindow.Title);
                                }
                            }

                            System.Diagnostics.Process installation = new System.Diagnostics.Process();
                            installation.StartInfo.FileName = fullSourcePath;
                            string CommandLine = SilentRun ? component.CommandLineSilent : component.CommandLine;
                            string lang = Autorun.Tool.Language.Convert.ToMsiLanguageCodeString(
                                Autorun.Tool.Language.Convert.FromSystemCultureString(Thread.CurrentThread.CurrentUICulture.ToString()));
                            // The token _LANGUAGEID_ in the command line is replaced by the code
                            // derived from the current UI culture.
                            CommandLine = CommandLine.Replace("_LANGUAGEID_", lang);
                            // These are non-short-circuit & operators, but all three operands are
                            // plain bools, so the result is the same as with &&.
                            if (!SilentRun & hideeula & component.Type == Component.Types.Main)
                            {
                                CommandLine = AddMsiSwitch(CommandLine, "SHOWLIC", "0");
                            }
                            installation.StartInfo.Arguments = CommandLine;
                            Log.WriteInfo("Launching: '{0}' '{1}'", installation.StartInfo.FileName, installation.StartInfo.Arguments);
                            if (component.ForceRunAsAdmin)
                            {
                                // The runas verb works only with UseShellExecute set to true.
                                installation.StartInfo.UseShellExecute = true;
                                installation.StartInfo.Verb = "runas";
                            }
                            installation.Start();
                            Log.WriteInfo("StartInstallation. The component '{0}' launched.", component.ToLog());

                            if (component.WaitForExit == Autorun.Component.WaitForExitModes.YesCheckExitCode ||
                                component.WaitForExit == Autorun.Component.WaitForExitModes.YesIgnoreExitCode)
                            {
                                installation.WaitForExit();

                                if (window != null)
                                {
                                    window.HideWindow();
                                }
                                Log.WriteInfo("Launched: '{0}'. ExitCode: '{1}'", installation.StartInfo.FileName, installation.ExitCode);
                                if (component.WaitForExit == Autorun.Component.WaitForExitModes.YesCheckExitCode)
                                {
                                    // The last awaited installer's code wins, but an OK keeps a
                                    // Reboot_Required that an earlier installer asked for.
                                    if (installation.ExitCode == (int)MsiReturnCodes.OK)
                                    {
                                        if (InstallResult != AutorunReturnCodes.Reboot_Required)
                                        {
                                            InstallResult = AutorunReturnCodes.OK;
                                        }
                                    }
                                    //it is not clear what was exit code when the user cancelled the installation,
                                    //so assume:
                                    //0, 1602 User cancelled installation.
                                    //1603 Fatal error during installation
                                    //1618 Another installation is already in progress.
                                    //3 The installation source for this product is not available. Verify that the source exists and that you can access it
                                    //1660 Another installation is already in progress
                                    else if (installation.ExitCode == (int)MsiReturnCodes.User_Canceled1 ||
                                             installation.ExitCode == (int)MsiReturnCodes.User_Canceled2)
                                    {
                                        InstallResult = AutorunReturnCodes.User_Canceled;
                                    }
                                    else if (installation.ExitCode == (int)MsiReturnCodes.OkReboot)
                                    {
                                        InstallResult = AutorunReturnCodes.Reboot_Required;
                                    }
                                    else if (installation.ExitCode == (int)MsiReturnCodes.UnknownWin7Error)
                                    {
                                        Log.WriteInfo("Launch result: UW7E");
                                        if (InstallResult != AutorunReturnCodes.Reboot_Required)
                                        {
                                            InstallResult = AutorunReturnCodes.OK;
                                        }
                                    }
                                    //every other exit code is considered error
                                    else
                                    {
                                        // Throwing here stops all remaining components. The catch
                                        // sets the result to Error and hides this component's
                                        // progress window.
                                        throw new Exception("Setup error.");
                                    }
                                }
                            }

                        }
                        if (pipeClient != null)
                        {
                            // The step counter advances for every component, whether it was
                            // installed or skipped.
                            pipeClient.ReportProgress(++step);
                        }
                    }
                }
                catch (Exception exc)
                {
                    Log.WriteError(exc.Message);
                    InstallResult = AutorunReturnCodes.Error;
                    if (window != null)
                    {
                        window.HideWindow();
                    }
                }
                finally
                {
                    if (pipeClient != null)
                    {
                        // In silent mode the pipe is always told the run finished and is
                        // disconnected, even after an error.
                        pipeClient.ReportFinish();
                        pipeClient.DisconnectClient();
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteError(exc.Message);
                InstallResult = AutorunReturnCodes.Error;
            }
            Log.WriteInfo("InstallLauncher.StartInstallation end '{0}'", InstallResult);
            return InstallResult;
        }

        private string AddMsiSwitch(string commandLine, string property, string value)
        {

            if (commandLine.Contains("/v\""))
            {
                // Inserting right after the first /v" keeps the new property inside the existing
                // quoted MSI argument. Example: /v"/qn" becomes /v"SHOWLIC=0 /qn".
                commandLine = commandLine.Replace("/v\"", string.Format("/v\"{0}={1} ", property, value));
            }
            else
            {
                // With no /v" block present, a new quoted block is appended to the command line.
                commandLine = String.Format("{0} /v\"{1}={2}\"",
                    commandLine, property, value);
            }
            return commandLine;
        }

        #endregion Installation

        #region Launching
        public List<Autorun.Component> GetLaunchableApps()
        {
            List<Autorun.Component> launchables = new List<Autorun.Component>();
            foreach (Autorun.Component component in components.Items)
            {
                try
                {
                    // Any exception while resolving the path only drops that component from the
                    // list.
                    if (Autorun.Components.IsSystemSupported(component) &&
                        System.IO.File.Exists(component.GetLaunchableAppPath()))
                    {
                        launchables.Add(component);
                    }
                }
                catch 
                {
                    //this is ok,
                    //a component may not contain a launchable app.
                    //not an error
                }
            }
            return launchables;
        }
        #endregion Launching
    }
}
