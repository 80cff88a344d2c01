/*
 * Tests exercise registry helpers against the current user's hive. RegistryConfigurator repairs
 * the Office14 tree when the session names a version, ParseVersion pulls a version number out of a
 * string, and RegistryAccess writes and reads typed values. A registry value can also override the
 * production build flag. Each test writes real keys and removes them in a finally block, so a
 * failed assertion still leaves the hive as it was.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using PeldaDex.Common.Properties;
using Xunit;

namespace PeldaDex.Common.Tests
{
    public class RegistryTests
    {
        /// <summary>
        /// Root of the version 14 tree; both the setup and the cleanup delete it whole, so each run
        /// starts without leftover values.
        /// </summary>
        private const string Office14 = @"Software\Microsoft\Office\14.0";
        private const string TestKey = @"Software\PeldaDex.Common.Tests";

        [Fact]
        public void ConfigureRegistryRepairsOffice14AndLeavesNothingToRepair()
        {
            // Passing false makes the delete do nothing when the tree is absent, so the first run
            // on a clean hive does not throw.
            Registry.CurrentUser.DeleteSubKeyTree(Office14, false);
            // A 600-byte blob whose byte 575 is 0x37; the repair is later expected to rewrite that
            // byte to 0x30.
            byte[] settings = new byte[600];
            settings[575] = 0x37;
            RegistryAccess.SetValue(RegistryHive.CurrentUser, Office14 + @"\Word\Data", "Settings", settings);
            try
            {
                // An empty session has no WORDVER, so the call succeeds but must not write
                // AccessVBOM, as the next line checks.
                Assert.Equal(ActionResult.Success, RegistryConfigurator.ConfigureRegistry(new Session()));
                Assert.Null(RegistryAccess.GetValue(RegistryHive.CurrentUser, Office14 + @"\Excel\Security", "AccessVBOM"));

                var session = new Session();
                // ParseVersion turns this value into 14, which selects the Office14 tree seeded
                // above.
                session["WORDVER"] = "Word.Application.14";
                Assert.Equal(ActionResult.Success, RegistryConfigurator.ConfigureRegistry(session));

                // The configurator leaves CR_EXCEPTION empty on a run that succeeds.
                Assert.Equal("", session["CR_EXCEPTION"]);
                Assert.Equal(1, RegistryAccess.GetValue(RegistryHive.CurrentUser, Office14 + @"\Excel\Security", "AccessVBOM"));
                Assert.Equal(1, RegistryAccess.GetValue(RegistryHive.CurrentUser, Office14 + @"\PowerPoint\Security", "AccessVBOM"));
                Assert.Equal(0x30, ((byte[])RegistryAccess.GetValue(RegistryHive.CurrentUser, Office14 + @"\Word\Data", "Settings"))[575]);
                // After the repair, CheckSettings over every change for version 14 reports None,
                // so a second run would have nothing left to do.
                Assert.Equal(OfficeRegistryChange.None, RegistryConfigurator.CheckSettings(OfficeRegistryChange.All, 14));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(Office14, false);
            }
        }

        [Fact]
        public void ParseVersionTakesTheNumberAfterTheLastDot()
        {
            // The cases are text after the last dot, a bare number, null and a non-numeric string;
            // the last two give null instead of throwing.
            Assert.Equal(14, RegistryConfigurator.ParseVersion("Word.Application.14"));
            Assert.Equal(14, RegistryConfigurator.ParseVersion("14"));
            Assert.Null(RegistryConfigurator.ParseVersion(null));
            Assert.Null(RegistryConfigurator.ParseVersion("x"));
        }

        [Fact]
        public void ValuesAreWrittenAndReadBack()
        {
            try
            {
                RegistryAccess.SetValue(RegistryHive.CurrentUser, TestKey, "text", "hello");
                RegistryAccess.SetValue(RegistryHive.CurrentUser, TestKey, "number", 42);
                RegistryAccess.SetValue(RegistryHive.CurrentUser, TestKey, "bytes", new byte[] { 1, 2, 3 });

                // Each value comes back as the type it was written with: string, int and byte
                // array.
                Assert.Equal("hello", RegistryAccess.GetValue(RegistryHive.CurrentUser, TestKey, "text"));
                Assert.Equal(42, RegistryAccess.GetValue(RegistryHive.CurrentUser, TestKey, "number"));
                Assert.Equal(new byte[] { 1, 2, 3 }, RegistryAccess.GetValue(RegistryHive.CurrentUser, TestKey, "bytes"));
                // Reading from a key that does not exist gives null rather than throwing.
                Assert.Null(RegistryAccess.GetValue(RegistryHive.CurrentUser, TestKey + @"\Missing", "text"));
                Assert.Throws<ArgumentNullException>(() => RegistryAccess.SetValue(RegistryHive.CurrentUser, TestKey, "none", null));

                RegistryAccess.SetPeldaDexUsageFlag();
                Assert.Equal("1", RegistryAccess.GetValue(RegistryHive.CurrentUser,
                    RegistryAccess.PELDADEX_OMAHA_CLIENTSTATE_KEY, RegistryAccess.PELDADEX_OMAHA_USED_FLAG_VALUE_NAME));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(TestKey, false);
                // Only the flag value is removed; the client state key itself is left in place.
                Registry.CurrentUser.OpenSubKey(RegistryAccess.PELDADEX_OMAHA_CLIENTSTATE_KEY, true)
                    .DeleteValue(RegistryAccess.PELDADEX_OMAHA_USED_FLAG_VALUE_NAME, false);
            }
        }

        [Fact]
        public void TheProductionOverrideInTheSettingsKeyMakesAProductionBuild()
        {
            const string settingsKey = @"Software\PeldaDex\PeldaDex\2.0";
            RegistryAccess.SetValue(RegistryHive.CurrentUser, settingsKey, "ProductionBuildOverride", "True");
            try
            {
                // Reload is called after writing and again after deleting, so IsProductionBuild is
                // checked against the registry's current state each time.
                CommonSettings.Default.Reload();
                Assert.True(Utilities.IsProductionBuild);
            }
            finally
            {
                Registry.CurrentUser.OpenSubKey(settingsKey, true).DeleteValue("ProductionBuildOverride");
                CommonSettings.Default.Reload();
            }
            // Outside the try the override is gone, so the build reads as non-production.
            Assert.False(Utilities.IsProductionBuild);
        }
    }
}
