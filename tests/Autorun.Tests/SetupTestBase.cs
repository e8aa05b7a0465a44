/*
 * Gives each test its own Autorun.xml and registry values: xUnit builds a new instance for every
 * test, whose field initializer saves the shipped config and whose Dispose restores it and deletes
 * the test key.
 */
using System;
using System.IO;
using Autorun.Configuration;
using Microsoft.Win32;
using Xunit;

// The tests share Autorun.xml beside Autorun.exe and one registry key.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Autorun.Tests
{
    /// <summary>
    /// Writes Autorun.xml beside Autorun.exe and values under HKEY_CURRENT_USER, and puts both
    /// back after each test.
    /// </summary>
    public abstract class SetupTestBase : IDisposable
    {
        protected const string RegFullPath = @"HKEY_CURRENT_USER\Software\AutorunTests";
        private const string RegPath = @"Software\AutorunTests";
        protected static readonly string ConfigPath = Path.Combine(
            Path.GetDirectoryName(typeof(Components).Assembly.Location), "Autorun.xml");
        /// <summary>
        /// Read before any test writes, since the test body runs only after construction.
        /// </summary>
        private readonly string shippedConfig = File.ReadAllText(ConfigPath);

        protected void WriteConfig(string body)
        {
            File.WriteAllText(ConfigPath, "<Configuration>" + body + "</Configuration>");
        }

        internal Components ReadComponents(params string[] components)
        {
            // Wraps the given component elements in Components inside Configuration and returns
            // what FillComponents makes of them.
            WriteConfig("<Components>" + string.Join("", components) + "</Components>");
            return new XmlConfigReader().FillComponents();
        }

        protected void SetRegValue(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegPath))
            {
                key.SetValue(name, value);
            }
        }

        public void Dispose()
        {
            File.WriteAllText(ConfigPath, shippedConfig);
            // False lets the call pass when the test wrote no registry value and the key is
            // absent.
            Registry.CurrentUser.DeleteSubKeyTree(RegPath, false);
        }
    }
}
