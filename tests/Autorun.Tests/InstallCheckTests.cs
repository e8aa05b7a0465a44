/*
 * Checks the install, repair, launch-path and system-support decisions of Components against
 * values the tests write under HKEY_CURRENT_USER\Software\AutorunTests, and the splitting of a
 * full registry path into hive and subkey. A registry check reads key|value name|operator|value,
 * or just a key.
 */
using System.IO;
using System.Linq;
using Autorun.Tool;
using Microsoft.Win32;
using Xunit;

namespace Autorun.Tests
{
    public class InstallCheckTests : SetupTestBase
    {
        [Fact]
        public void IsInstallRequired_IsFalseOnlyWhenTheRegistryValueComparesTrue()
        {
            SetRegValue("Version", "2.0");

            Components components = ReadComponents(
                "<C Type='Main' ExistsRegx64='" + RegFullPath + "|Version|greater-than-or-equal|1.9' />",
                "<C Type='Main' ExistsRegx64='" + RegFullPath + "|Version|greater-than|2.0' />");

            // Stored 2.0 >= 1.9 holds, so the first product counts as present and needs no
            // install; 2.0 > 2.0 fails, so the second needs one.
            Assert.False(Components.IsInstallRequired(components.Items[0]));
            Assert.True(Components.IsInstallRequired(components.Items[1]));
        }

        [Fact]
        public void IsRepairRequired_SkipsPrerequisitesAndRerunsAnInstalledMainComponent()
        {
            SetRegValue("Version", "2.0");

            Components components = ReadComponents(
                "<C Type='Prerequisite' ExistsRegx64='" + RegFullPath + "' />",
                "<C Type='Main' ExistsRegx64='" + RegFullPath + "|Version|equal|2.0' />");

            // The prerequisite needs no repair though its key exists; the installed Main component
            // does.
            Assert.False(Components.IsRepairRequired(components.Items[0]));
            Assert.True(Components.IsInstalled(components.Items[1]));
            Assert.True(Components.IsRepairRequired(components.Items[1]));
        }

        [Fact]
        public void GetLaunchableAppPath_CombinesTheRegistryFolderWithTheAppName()
        {
            string folder = Path.GetTempPath();
            SetRegValue("InstallDir", folder);

            Components components = ReadComponents(
                "<C Type='Main' LaunchAtTheEndReg='" + RegFullPath + "|InstallDir|app.exe' />");

            // LaunchAtTheEndReg reads key|value|exe; the value read is the folder, and the exe
            // name is joined onto it with Path.Combine.
            Assert.Equal(Path.Combine(folder, "app.exe"), components.Items[0].GetLaunchableAppPath());
        }

        [Fact]
        public void IsInstalled_TriesThe32BitCheckAfterThe64BitOneForBoth_AndNeedsKeyAndValue()
        {
            SetRegValue("Version", "2.0");
            string failing64 = "ExistsRegx64='" + RegFullPath + "|Version|less-than|1.0' ";
            string passing86 = "ExistsRegx86='" + RegFullPath + "|Version|equal|2.0' ";

            Components components = ReadComponents(
                "<C Type='Main' " + failing64 + passing86 + "/>",
                "<C Type='Main' SystemArchitecture='x64' " + failing64 + passing86 + "/>",
                "<C Type='Main' ExistsRegx64='" + RegFullPath + "' />",
                "<C Type='Main' ExistsRegx64='" + RegFullPath + "\\Missing' />",
                "<C Type='Main' ExistsRegx64='" + RegFullPath + "|Missing|equal|2.0' />");

            // Traced: the first, for both architectures, fails 2.0 < 1.0 in the 64-bit check and
            // then passes the 32-bit equal check; the second, x64 only, does not reach the 32-bit
            // check; the third needs only its key; the fourth lacks the key and the fifth lacks
            // the value.
            Assert.Equal(new[] { true, false, true, false, false }, components.Items.Select(Components.IsInstalled));
        }

        [Fact]
        public void IsSystemSupported_TakesEmptyAndUnparsableAsSupported()
        {
            Components components = ReadComponents(
                "<C Type='Main' />",
                "<C Type='Main' MinSystemSupport='999.0' />",
                "<C Type='Main' MinSystemSupport='x.1' />");

            // A blank requirement and "x.1", which does not parse, count as supported; 999.0 is
            // above the running system's version.
            Assert.Equal(new[] { true, false, true }, components.Items.Select(Components.IsSystemSupported));
        }

        [Theory]
        [InlineData("HKEY_LOCAL_MACHINE", RegistryHive.LocalMachine)]
        [InlineData("HKEY_CURRENT_USER", RegistryHive.CurrentUser)]
        [InlineData("HKEY_CLASSES_ROOT", RegistryHive.ClassesRoot)]
        [InlineData("HKEY_USERS", RegistryHive.Users)]
        [InlineData("HKEY_CURRENT_CONFIG", RegistryHive.CurrentConfig)]
        public void SplitHiveType_SplitsEachRootName(string root, RegistryHive expected)
        {
            // Starts on a hive that no row expects, so a hive left unchanged would fail the check.
            RegistryHive hive = RegistryHive.PerformanceData;
            string key = "";

            Assert.True(RegistryEx.SplitHiveType(root + @"\SOFTWARE\Vendor", ref hive, ref key));
            Assert.Equal(expected, hive);
            Assert.Equal(@"SOFTWARE\Vendor", key);
        }

        [Fact]
        public void SplitHiveType_LeavesBothRefs_ForAnUnknownRoot()
        {
            RegistryHive hive = RegistryHive.LocalMachine;
            string key = "before";

            // Only the long root names are known, so the short HKLM gives false.
            Assert.False(RegistryEx.SplitHiveType(@"HKLM\SOFTWARE\Vendor", ref hive, ref key));
            Assert.Equal(RegistryHive.LocalMachine, hive);
            Assert.Equal("before", key);
        }
    }
}
