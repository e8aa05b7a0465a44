/*
 * Checks how XmlConfigReader turns Autorun.xml into Components, that a missing file throws, and
 * that the shipped file reads but does not pass SecureXml verification. Each test works on the
 * config that the base class puts back afterwards.
 */
using System.IO;
using System.Linq;
using Autorun.Configuration;
using Xunit;

namespace Autorun.Tests
{
    public class ConfigTests : SetupTestBase
    {
        [Fact]
        public void FillComponents_OrdersPrerequisitesMainHotfixesAndSkipsUnknownTypes()
        {
            Components components = ReadComponents(
                "<C Type='Hotfix' Source='hotfix.exe' />",
                "<C Type='Main' Source='main.exe' ExistsRegx64='HKEY_CURRENT_USER\\Software\\P|Version|greater-than-or-equal|1.9' />",
                "<C Type='Prerequisite' Source='prereq.exe' WaitForExit='No' SystemArchitecture='x86' />",
                "<C Type='Driver' Source='driver.exe' />");

            // The order follows the type, Prerequisite then Main then Hotfix, not the order in the
            // file, and the Driver element is left out.
            Assert.Equal(new[] { "prereq.exe", "main.exe", "hotfix.exe" }, components.Items.Select(c => c.Source));
            Component prereq = components.Items[0];
            Assert.Equal(Component.WaitForExitModes.No, prereq.WaitForExit);
            Assert.Equal(Component.Architecture.X86, prereq.SystemArchitecture);
            Component main = components.Items[1];
            // With no WaitForExit or SystemArchitecture attribute, Main gets YesIgnoreExitCode and
            // Both.
            Assert.Equal(Component.WaitForExitModes.YesIgnoreExitCode, main.WaitForExit);
            Assert.Equal(Component.Architecture.Both, main.SystemArchitecture);
            // The ExistsRegx64 text splits at '|' into key, value name, operator and value, with
            // "greater-than-or-equal" turned into ">=".
            Assert.Equal(new[] { @"HKEY_CURRENT_USER\Software\P", "Version", ">=", "1.9" },
                new[] { main.ExistsRegKeyx64, main.ExistsRegNamex64, main.ExistsRegCompareLogicx64, main.ExistsRegValuex64 });
        }

        [Fact]
        public void XmlConfigReader_ThrowsFileNotFound_WhenTheConfigIsMissing()
        {
            // Dispose writes the shipped text back, so deleting the file here does not affect
            // later tests.
            File.Delete(ConfigPath);

            Assert.Throws<FileNotFoundException>(() => new XmlConfigReader());
        }

        [Fact]
        public void ShippedConfig_IsReadButNotVerified()
        {
            // No config is written in this test, so the reader sees the shipped file.
            XmlConfigReader reader = new XmlConfigReader();
            Assert.NotEqual("", reader.GetTextData("/Configuration/General", "ProductName"));
            Assert.Contains(reader.FillComponents().Items, c => c.Type == Component.Types.Main);

            SecureXml secureXml = new SecureXml();
            Assert.False(secureXml.Verify(reader.XmlFile));
            Assert.False(secureXml.Verify(reader.XmlFile + ".missing"));
        }
    }
}
