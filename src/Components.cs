/*
 * Holds the ordered list of installer components and the static checks that decide whether each
 * one should run. IsInstallRequired tests OS support first and then an existing install, while
 * IsRepairRequired tests OS support and then skips prerequisites. IsSystemSupported compares the
 * OS version with a "Major.Minor" minimum and checks the architecture. IsInstalled reads the
 * 64-bit registry view, then the 32-bit one, and hands each to IsInstalledByReg for a key, value
 * and comparison test.
 */
namespace Autorun
{
    using System;
    using System.Collections.Generic;
    using Autorun.Configuration;
    using Autorun.Tool;
    using Autorun.Tool.Logging;
    using Microsoft.Win32;


    /// <summary>
    /// Defines list of Component instance and contains operations relevant to the whole list.
    /// </summary>
    class Components
    {
        /// <summary>
        /// Items is public and kept in insertion order, and callers loop over it directly; adding
        /// to it directly skips the log line that Add writes.
        /// </summary>
        public List<Autorun.Component> Items = new List<Component>();


        public void Add(Autorun.Component newItem)
        {
            this.Items.Add(newItem);
            // ToLogFull formats all of the component's settings, so the log records how each added
            // item was configured.
            Log.WriteInfo("Components Add new component to the list. '{0}'", newItem.ToLogFull());
        }

        /// <summary>
        /// Adds each item through Add, in the given order.
        /// </summary>
        public void AddRange(IEnumerable<Autorun.Component> newItems)
        {
            foreach (Autorun.Component newItem in newItems)
            {
                Add(newItem);
            }
        }

        #region Check Methods

        public static bool IsInstallRequired(Autorun.Component component)
        {
            Log.WriteInfo("Components.IsInstallRequired start.");
            // OS support is tested before the registry, so a component for another OS version or
            // architecture counts as not required even if its registry marker is present.
            if (!IsSystemSupported(component))
            {
                Log.WriteInfo("The component '{0}' does not support this OS.", component.Source);
                return false;
            }
            else if (IsInstalled(component))
            {
                Log.WriteInfo("The component '{0}' already installed.", component.Source);
                return false;
            }
            return true;
        }

        public static bool IsRepairRequired(Autorun.Component component)
        {
            Log.WriteInfo("Components.IsRepairRequired start.");
            if (!IsSystemSupported(component))
            {
                Log.WriteInfo("The component '{0}' does not support this OS.", component.Source);
                return false;
            }
            else if (component.Type == Autorun.Component.Types.Prereq)
            {
                Log.WriteInfo("Skip prerequisite '{0}'.", component.Source);
                return false;
            }
            return true;
        }

        public static bool IsSystemSupported(Autorun.Component component)
        {
            Log.WriteInfo("Components.IsSystemSupported start. '{0}'", component.ToLog());
            bool result = true;
            try
            {
                // An empty minimum throws on purpose: the catch below turns any exception into
                // true, so "no requirement" means supported. The same catch makes a null or
                // non-numeric value such as "abc" count as supported.
                if (component.MinSystemSupport == "")
                {
                    throw new Exception("It is ok, no system requirements was defined.");
                }

                // For example, "6.1" gives Version(6,1) and "6" gives Version(6,0); any third part
                // such as the "7600" in "6.1.7600" is ignored.
                string[] minVersionDot = component.MinSystemSupport.Split('.');
                int mVMajor = Convert.ToInt32(minVersionDot[0]);
                int mVMinor = 0;
                if (minVersionDot.Length > 1) 
                {
                    mVMinor = Convert.ToInt32(minVersionDot[1]);
                }
                Version minimumVersion = new Version(mVMajor, mVMinor);

                if (Environment.OSVersion.Version < minimumVersion)
                {
                    Log.WriteInfo("Not supported OS version: '{0}'", Environment.OSVersion.Version);
                    result = false;
                }
                else
                {
                    Autorun.Tool.SystemEx systemEx = new Autorun.Tool.SystemEx();
                    // Both never fails these tests; only X86 on a 64-bit OS or X64 on a 32-bit OS
                    // sets result to false.
                    if (systemEx.Is64BitOperatingSystem() && component.SystemArchitecture == Autorun.Component.Architecture.X86)
                    {
                        Log.WriteInfo("Not supported OS architecture: '64-bit'");
                        result = false;
                    }
                    if (!systemEx.Is64BitOperatingSystem() && component.SystemArchitecture == Autorun.Component.Architecture.X64)
                    {
                        Log.WriteInfo("Not supported OS architecture: '32-bit'");
                        result = false;
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteError(exc.Message);
                // Errors fall back to supported, so a bad setting never blocks a component from
                // installing.
                result = true;
            }

            Log.WriteInfo("Components.IsSystemSupported end ({0})", result);
            return result;
        }

        /// <summary>
        /// Checks if the components already installed.
        /// </summary>
        /// <param name="component">One Autorun component instance that contains settings relevant to this operation.</param>
        /// <returns>True if this component is already installed. False if not installed or cannot determine for any reason.</returns>
        public static bool IsInstalled(Autorun.Component component)
        {
            Log.WriteInfo("Components.IsInstalled start. '{0}'", component.ToLog());
            bool result = false;
            try
            {
                Autorun.Tool.SystemEx systemEx = new Autorun.Tool.SystemEx();
                // An architecture mismatch throws to reach the catch, which reports the component
                // as not installed.
                if (systemEx.Is64BitOperatingSystem() && component.SystemArchitecture == Autorun.Component.Architecture.X86)
                {
                    Log.WriteInfo("The component does not support 64-bit OS.");
                    throw new Exception();
                }
                if (!systemEx.Is64BitOperatingSystem() && component.SystemArchitecture == Autorun.Component.Architecture.X64)
                {
                    Log.WriteInfo("The component does not support 32-bit OS.");
                    throw new Exception();
                }
                // For Both, the 64-bit view is read first and the 32-bit view only when that finds
                // nothing, so a marker in either view is enough.
                if (component.SystemArchitecture == Autorun.Component.Architecture.X64 ||
                    component.SystemArchitecture == Autorun.Component.Architecture.Both)
                {
                    result = IsInstalledByReg(component.ExistsRegKeyx64, component.ExistsRegNamex64,
                                              component.ExistsRegValuex64, component.ExistsRegCompareLogicx64, RegistryEx.RegistryHiveType.X64);
                }
                if (result == false)
                {
                    if (component.SystemArchitecture == Autorun.Component.Architecture.X86 ||
                        component.SystemArchitecture == Autorun.Component.Architecture.Both)
                    {
                        result = IsInstalledByReg(component.ExistsRegKeyx86, component.ExistsRegNamex86,
                                                  component.ExistsRegValuex86, component.ExistsRegCompareLogicx86, RegistryEx.RegistryHiveType.X86);
                    }
                }
            }
            catch
            {
                Log.WriteInfo("Exception happened.");
                result = false;
            }
            Log.WriteInfo("Components.IsInstalled end ({0})", result);
            return result;
        }

        private static bool IsInstalledByReg(string key, string name, string value, string compareLogic, RegistryEx.RegistryHiveType hiveType)
        {
            Log.WriteInfo("Components.IsInstalledByReg start. {0};{1};{2};{3};{4}", key, name, value, compareLogic, hiveType);
            // An empty key means the component has no registry marker, so it is treated as not
            // installed and will be installed every time it is supported.
            if (key == "")
            {
                Log.WriteInfo("Components.IsInstalledByReg end. (false: because no regKey was defined.)");
                return false;
            }

            // hive and keyS start as LocalMachine and the whole key string; SplitHiveType may
            // replace them with the parsed hive and the remaining path.
            RegistryHive hive = RegistryHive.LocalMachine;
            string keyS = key;
            RegistryEx.SplitHiveType(key, ref hive, ref keyS);

            // The using blocks dispose both keys on every return inside them, including the early
            // ones.
            using (RegistryKey Base = RegistryEx.OpenBaseKey(hive, RegistryEx.RegistryAccessMask.QueryValue, hiveType))
            {
                using (RegistryKey SubKey = Base.OpenSubKey(keyS, false))
                {
                    if (SubKey == null)
                    {
                        Log.WriteInfo("Components.IsInstalledByReg end. (false: because the regKey was not accessible.)");
                        return false;
                    }
                    // With no value name set, the key's existence alone marks the component as
                    // installed.
                    if (name == "")
                    {
                        Log.WriteInfo("Components.IsInstalledByReg end. (true: because the regKey exists but no regName was defined.)");
                        return true;
                    }
                    object regValue = SubKey.GetValue(name);
                    if (regValue == null)
                    {
                        Log.WriteInfo("Components.IsInstalledByReg end. (false: because the name of the regKey was not accessible.)");
                        return false;
                    }
                    // The value is turned into text before comparing, so a DWORD 1 is compared as
                    // "1"; the meaning of compareLogic is left to CompareEx.
                    Log.WriteInfo("Components.IsInstalledByReg compare: '{0}{1}{2}'", regValue.ToString(), compareLogic, value);
                    if (!CompareEx.Compare(regValue.ToString(), compareLogic, value))
                    {
                        Log.WriteInfo("Components.IsInstalledByReg end. (false: the result of the compare is false.)");
                        return false;
                    }
                }
            }
            Log.WriteInfo("Components.IsInstalledByReg end. (true)");
            return true;
        }
        #endregion Check Methods
    }
}
