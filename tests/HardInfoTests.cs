/*
 * Checks GetHardInfo's machine and registration codes against sysfs trees built in a temporary
 * folder, which the WMI classes read through SYSFS_PATH. Each test builds its tree with MakeSysfs
 * before querying. Dispose clears the variable and removes the tree, so no tree outlives its test.
 */
using System;
using System.IO;
using RegainElves_X.RegainElvesClass;
using Xunit;

namespace Tests
{
    // The machine code and the registration code, over sysfs trees that the WMI stand-in reads.
    public class HardInfoTests : IDisposable
    {
        /// <summary>
        /// A new random folder for each test instance; nothing exists there until MakeSysfs runs.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        // Points SYSFS_PATH at a new tree: a board serial (none when null) and adapters given as
        // "name type operstate address".
        private void MakeSysfs(string board, params string[] adapters)
        {
            // The dmi folder is made even with no serial, so a null board means a missing file,
            // not a missing folder.
            Directory.CreateDirectory(Path.Combine(root, "class/dmi/id"));
            if (board != null)
                File.WriteAllText(Path.Combine(root, "class/dmi/id/board_serial"), board + "\n");
            foreach (string adapter in adapters)
            {
                // For example "eth0 1 up 12:34:56" gives class/net/eth0 with type 1, operstate up
                // and address 12:34:56; type 772 marks loopback, which the query skips.
                string[] fields = adapter.Split(' ');
                string dir = Path.Combine(root, "class/net", fields[0]);
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "type"), fields[1] + "\n");
                File.WriteAllText(Path.Combine(dir, "operstate"), fields[2] + "\n");
                File.WriteAllText(Path.Combine(dir, "address"), fields[3] + "\n");
            }
            Environment.SetEnvironmentVariable("SYSFS_PATH", root);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SYSFS_PATH", null);
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        [Fact]
        public void MachineCodeMixesBoardAndMacFromTheirEnds()
        {
            MakeSysfs("ABC", "eth0 1 up 12:34:56");
            GetHardInfo hardInfo = new GetHardInfo();
            hardInfo.GetMachineCode();
            // The expected code is X_ followed by two reversed strings taken in turns. The board
            // reversed is CBA and the MAC digits reversed are 654321. Pairing them gives C6, B5
            // and A4, and the rest of the longer one, 321, is appended.
            Assert.Equal("X_C6B5A4321", hardInfo.str_MachineCode);
        }

        [Fact]
        public void MachineCodeTakesTheFirstIpEnabledAdapterAndTheRestOfALongerBoard()
        {
            // eth0 is down and lo is loopback, so wlan0's 1:2 is used and wlan1 is ignored;
            // GFEDCBA with 21 gives G2, F1, then EDCBA.
            MakeSysfs("ABCDEFG", "eth0 1 down 98:76", "lo 772 up 00:00", "wlan0 1 up 1:2", "wlan1 1 up 3:4");
            GetHardInfo hardInfo = new GetHardInfo();
            hardInfo.GetMachineCode();
            Assert.Equal("X_G2F1EDCBA", hardInfo.str_MachineCode);
        }

        [Fact]
        public void MachineCodeFailsWithoutABoard()
        {
            MakeSysfs(null, "eth0 1 up 12:34:56");
            Assert.Throws<NullReferenceException>(() => new GetHardInfo().GetMachineCode());
        }

        [Fact]
        public void RegistrationCodeIsMadeFromTheGivenCodeOrThisMachines()
        {
            GetHardInfo given = new GetHardInfo();
            given.GetRegistrationCode("X_ABC123456789");
            Assert.Equal("4KYW1-LDJL9-CS9S5-EELU3-NPKEB", given.str_RegisterCode);

            MakeSysfs("ABC", "eth0 1 up 12:34:56");
            GetHardInfo local = new GetHardInfo();
            local.GetRegistrationCode("");
            // The same machine code must give the same registration code whether it is passed in
            // or read from sysfs after an empty argument.
            given.GetRegistrationCode("X_C6B5A4321");
            Assert.Equal("X_C6B5A4321", local.str_MachineCode);
            Assert.Equal(given.str_RegisterCode, local.str_RegisterCode);
        }
    }
}
