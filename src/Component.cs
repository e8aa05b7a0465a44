namespace Autorun
{
    using System.IO;
    using Autorun.Tool;
    using Autorun.Tool.Logging;
    using Microsoft.Win32;
    using System;

    /// <summary>
    /// Represents one specific installation item.
    /// It can have various type (little not relevant for GUI installers) and
    /// defines installation procedures.
    /// It also contains some pointers for checking if the item is already installed.
    /// </summary>
    class Component
    {
        #region Enums
        /// <summary>
        /// The choosen types currently.
        /// </summary>
        public enum Types
        {
            Prereq,
            Main,
            Hotfix
        }

        /// <summary>
        /// If the installation routine is running as a separate process and
        /// should wait for it to exit or if fails and can always continue (ignore fails).
        /// </summary>
        public enum WaitForExitModes
        {
            /// <summary>
            /// No means the installer is started and not awaited. Its exit code is never read, and
            /// no progress window is shown for it.
            /// </summary>
            No,
            YesCheckExitCode,
            YesIgnoreExitCode
        }

        public enum Architecture
        {
            X86,
            X64,
            Both
        }
        #endregion Enums

        #region Properties
        public Types Type { get; set; }
        /// <summary>
        /// Path to file relative to the main application folder.
        /// </summary>
        public string Source { get; set; }
        public WaitForExitModes WaitForExit { get; set; }
        /// <summary>
        /// Used in Vista to force the elevation dialog.
        /// </summary>
        public bool ForceRunAsAdmin { get; set; }
        public bool ShowProgressWindow { get; set; }
        /// <summary>
        /// Used only in graphical progress window.
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// Not used currently.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Used during GUI installation.
        /// </summary>
        public string CommandLine { get; set; }
        public string CommandLineSilent { get; set; }
        /// <summary>
        /// If the OS version does not meet the minimum system requirement, this
        /// Component will be skipped.
        /// Format is: "Major.Minor".
        /// Example: "5.1" -> WinXP
        /// </summary>
        public string MinSystemSupport { get; set; }
        /// <summary>
        /// Restricts the usage of this Component instance
        /// to the given OS architecture.
        /// </summary>
        public Architecture SystemArchitecture { get; set; }

        /// <summary>
        /// These x86 and x64 settings are checked against the matching registry view by
        /// Components.IsInstalled. An empty key means that check reports not installed.
        /// </summary>
        public string ExistsRegKeyx86 { get; set; }
        public string ExistsRegNamex86 { get; set; }
        public string ExistsRegValuex86 { get; set; }
        /// <summary>
        /// This operator string is handed to CompareEx.Compare to compare the registry value with
        /// ExistsRegValuex86.
        /// </summary>
        public string ExistsRegCompareLogicx86 { get; set; }

        public string ExistsRegKeyx64 { get; set; }
        public string ExistsRegNamex64 { get; set; }
        public string ExistsRegValuex64 { get; set; }
        public string ExistsRegCompareLogicx64 { get; set; }

        /// <summary>
        /// The registry path where the application path defined in the registry.
        /// If this exists, the last app dialog will run it.
        /// </summary>
        public string LaunchAtTheEndRegPath { get; set; }
        /// <summary>
        /// The registry value name where the application path defined in the registry.
        /// If this exists, the last app dialog will run it.
        /// </summary>
        public string LaunchAtTheEndRegValue { get; set; }
        /// <summary>
        /// The value of the last app launch dialog regarding LaunchAtTheEndRegPath
        /// and LaunchAtTheEndRegValue.
        /// If this exists, the last app dialog will run it.
        /// </summary>
        public string LaunchAtTheEndRegApp { get; set; }

        /// <summary>
        /// A Prereq marked with this flag is skipped by InstallLauncher.IsAllComponentsInstalled.
        /// </summary>
        public bool CustomKitExtension { get; set; }
        #endregion

        public string ToLog()
        {
            // This short form is used in most log lines. ToLogFull dumps every setting.
            return string.Format("{0} ({1})", DisplayName, Source);
        }

        public string ToLogFull()
        {
            return string.Format(
                "{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, " +
                "{8}, {9}, {10}, " +
                "{11}, {12}, {13}, {14}, " +
                "{15}, {16}, {17}, {18}, {19}, " +
                "{20}, {21}", 
                DisplayName, 
                Source,
                Type,
                WaitForExit,
                ForceRunAsAdmin,
                ShowProgressWindow,
                Description,
                CommandLine,

                CommandLineSilent,
                MinSystemSupport,
                SystemArchitecture,

                ExistsRegKeyx86,
                ExistsRegNamex86,
                ExistsRegValuex86,
                ExistsRegCompareLogicx86,

                ExistsRegKeyx64,
                ExistsRegNamex64,
                ExistsRegValuex64,
                ExistsRegCompareLogicx64,

                LaunchAtTheEndRegPath,
                LaunchAtTheEndRegValue,
                LaunchAtTheEndRegApp
                );
        }

        public string GetLaunchableAppPath()
        {
            Log.WriteInfo("Component.GetLaunchableAppPath start.");
            // Both the registry path and the value name must be set. Null values pass this test
            // and can then fail further down.
            if (this.LaunchAtTheEndRegPath != "" && this.LaunchAtTheEndRegValue != "")
            {
                //first one if for LOCAL_MACHINE or LOCAL_USER first after "HKEY_"
                RegistryHive hive = RegistryHive.LocalMachine;
                string key = "";
                // The hive prefix of the path picks the hive. If the split fails, the method falls
                // through and returns an empty string.
                if (RegistryEx.SplitHiveType(this.LaunchAtTheEndRegPath, ref hive, ref key))
                {
                    // The cast throws if the value is not a string. GetLaunchableApps catches that
                    // and treats the component as not launchable.
                    string AppPath = (string)RegistryEx.GetValue(hive, key, this.LaunchAtTheEndRegValue);
                    if (this.LaunchAtTheEndRegApp != "")
                    {
                        // When LaunchAtTheEndRegApp is set, the registry value is treated as a
                        // folder. Example: "C:\App" plus "app.exe" gives "C:\App\app.exe".
                        AppPath = Path.Combine(AppPath, LaunchAtTheEndRegApp);
                    }
                    Log.WriteInfo("Component.GetLaunchableAppPath end. Path='{0}'", AppPath);
                    return AppPath;
                }
            }
            Log.WriteInfo("Component.GetLaunchableAppPath end. Empty.");
            return "";
        }
    }
}
