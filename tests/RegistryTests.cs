/*
 * Tests GetHardInfo's trial and activation values under the current user's key, and
 * OperatingOffice's version check under the machine's Office key, in Mono's registry. Each test
 * runs inside WithoutKey. It removes the key first and restores what was there afterwards, so
 * every test starts with no key and leaves the registry as it found it.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using RegainElves_X.RegainElvesClass;
using Xunit;

namespace Tests
{
    // The trial and activation values, and the Office version, in Mono's registry.
    public class RegistryTests
    {
        private const string TrialKey = "SOFTWARE\\LorraNex\\ExcelBackupTool";

        // Runs test with no key at path, then removes what it wrote and puts back the key's values.
        private static void WithoutKey(RegistryKey hive, string path, Action test)
        {
            RegistryKey saved = hive.OpenSubKey(path);
            // Null when the key is missing, which later decides whether the key is rebuilt or just
            // removed.
            var values = saved?.GetValueNames().ToDictionary(name => name, name => saved.GetValue(name));
            // The outermost key of path that is not there yet: the test makes it, and it goes after.
            string made = path;
            // For A\B\C where only A exists: parent A\B is missing, so made becomes A\B; parent A
            // exists, so the loop stops. If A\B exists, made stays A\B\C.
            for (string parent = path; parent.IndexOf('\\') > 0; made = parent)
            {
                parent = parent.Substring(0, parent.LastIndexOf('\\'));
                if (hive.OpenSubKey(parent) != null)
                    break;
            }
            hive.DeleteSubKeyTree(path, false);
            try
            {
                test();
            }
            finally
            {
                // A key that existed is removed and rebuilt with its old values; otherwise only
                // the keys the test created are removed.
                hive.DeleteSubKeyTree(values == null ? made : path, false);
                if (values != null)
                    using (RegistryKey key = hive.CreateSubKey(path))
                        foreach (var value in values)
                            key.SetValue(value.Key, value.Value);
            }
        }

        [Fact]
        public void TrialTermStoresTodayForReadRegistry()
        {
            WithoutKey(Registry.CurrentUser, TrialKey, () =>
            {
                GetHardInfo hardInfo = new GetHardInfo();
                hardInfo.ReadRegistry();
                Assert.Null(hardInfo.str_dateTime);
                hardInfo.TrialTerm();
                // The activation code is written by hand, and no SerialNumber value is written, so
                // str_Sequence stays null.
                Registry.SetValue("HKEY_CURRENT_USER\\" + TrialKey, "RegistryCode", "4KYW1-LDJL9-CS9S5-EELU3-NPKEB");

                GetHardInfo reader = new GetHardInfo();
                reader.ReadRegistry();
                Assert.Equal(DateTime.Today.ToString(), reader.str_dateTime);
                Assert.Equal("4KYW1-LDJL9-CS9S5-EELU3-NPKEB", reader.str_activateCode);
                Assert.Null(reader.str_Sequence);
            });
        }

        [Fact]
        public void ReadRegistryReadsNothingWithoutStartRunDay()
        {
            WithoutKey(Registry.CurrentUser, TrialKey, () =>
            {
                // RegistryCode and SerialNumber are present but TrialTerm never ran, so there is
                // no start day and ReadRegistry leaves all three fields null.
                Registry.SetValue("HKEY_CURRENT_USER\\" + TrialKey, "RegistryCode", "4KYW1-LDJL9-CS9S5-EELU3-NPKEB");
                Registry.SetValue("HKEY_CURRENT_USER\\" + TrialKey, "SerialNumber", "1");
                GetHardInfo hardInfo = new GetHardInfo();
                hardInfo.ReadRegistry();
                Assert.Null(hardInfo.str_dateTime);
                Assert.Null(hardInfo.str_activateCode);
                Assert.Null(hardInfo.str_Sequence);
            });
        }

        [Fact]
        public void OfficeVersionIs2003OnlyWithThe110Subkey()
        {
            WithoutKey(Registry.LocalMachine, "Software\\Microsoft\\Office", () =>
            {
                OperatingOffice office = new OperatingOffice();
                // No Office key gives null, a key with only another version's subkey gives an
                // empty string, and an 11.0 subkey gives Office2003.
                Assert.Null(office.GetOfficeVersion());
                Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Office\\16.0").Close();
                Assert.Equal("", office.GetOfficeVersion());
                Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Office\\11.0").Close();
                Assert.Equal("Office2003", office.GetOfficeVersion());
            });
        }
    }
}
