using Autorun.Tool.Logging;
using Microsoft.Win32;

namespace Autorun.Tool
{
    /// <summary>
    /// Reads registry keys given as full paths, such as "HKEY_LOCAL_MACHINE\SOFTWARE\Vendor\Product",
    /// in the 32-bit or the 64-bit registry view.
    /// </summary>
    static class RegistryEx
    {
        /// <summary>
        /// Which registry view a check reads: the 32-bit one or the 64-bit one.
        /// </summary>
        public enum RegistryHiveType
        {
            X86,
            X64
        }

        /// <summary>
        /// The access a caller asks for, with the values of the KEY_ access rights.
        /// </summary>
        public enum RegistryAccessMask
        {
            QueryValue = 0x0001
        }

        /// <summary>
        /// Splits a full key path into its hive and its subkey. An unknown root name gives false
        /// and leaves both refs as they were.
        /// </summary>
        public static bool SplitHiveType(string path, ref RegistryHive hive, ref string key)
        {
            string[] parts = path.Split(new char[] { '\\' }, 2);
            RegistryHive found;
            switch (parts[0].ToUpper())
            {
                case "HKEY_LOCAL_MACHINE":
                    found = RegistryHive.LocalMachine;
                    break;
                case "HKEY_CURRENT_USER":
                    found = RegistryHive.CurrentUser;
                    break;
                case "HKEY_CLASSES_ROOT":
                    found = RegistryHive.ClassesRoot;
                    break;
                case "HKEY_USERS":
                    found = RegistryHive.Users;
                    break;
                case "HKEY_CURRENT_CONFIG":
                    found = RegistryHive.CurrentConfig;
                    break;
                default:
                    Log.WriteInfo("RegistryEx.SplitHiveType: unknown hive in '{0}'.", path);
                    return false;
            }
            hive = found;
            key = parts.Length > 1 ? parts[1] : "";
            return true;
        }

        /// <summary>
        /// Opens the hive's base key in the view that the type names. The caller disposes it.
        /// </summary>
        public static RegistryKey OpenBaseKey(RegistryHive hive, RegistryAccessMask access, RegistryHiveType type)
        {
            Log.WriteInfo("RegistryEx.OpenBaseKey {0} {1} {2}.", hive, access, type);
            return RegistryKey.OpenBaseKey(hive, type == RegistryHiveType.X64 ? RegistryView.Registry64 : RegistryView.Registry32);
        }

        /// <summary>
        /// The named value of the subkey, or null where the subkey or the value is missing.
        /// </summary>
        public static object GetValue(RegistryHive hive, string key, string name)
        {
            Log.WriteInfo("RegistryEx.GetValue start. {0}\\{1} '{2}'", hive, key, name);
            object value = null;
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(key, false))
                {
                    if (subKey != null)
                    {
                        value = subKey.GetValue(name);
                    }
                }
            }
            Log.WriteInfo("RegistryEx.GetValue end. '{0}'", value);
            return value;
        }
    }
}
