/*
 * Runs the agent's machine-level helpers against a fake machine: service tag and OS discovery,
 * DPAPI, the registry utility, path checks, access rule comparers and the event logger.
 * MachineFixture makes one temporary folder, points TORRITIX_WMI_ROOT and TORRITIX_EVENTLOG_DIR at
 * it and lays out Linux-style files there whose contents the tests expect back. Through the
 * Machine collection, xUnit creates the fixture once, shares it with every test of MachineTests,
 * runs them one after another and disposes it at the end. Files rewritten by one test, such as
 * sys_vendor, and values put in the process-wide RegistryWrapper store stay in place for the tests
 * that run after it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Security;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.Agent.Common.PathIntegrity;
using Torritix.Remediation.Agent.Common.Utilities;
using Xunit;

namespace Torritix.Remediation.Agent.Common.Tests
{
    /// <summary>
    /// A machine laid out in a temporary folder, which the WMI stand-in reads in place of the real
    /// one, and a temporary event log folder.
    /// </summary>
    public sealed class MachineFixture : IDisposable
    {
        /// <summary>
        /// Each fixture instance gets a new folder of its own under the temp directory, with the
        /// prefix machine; Dispose removes it with all its contents.
        /// </summary>
        public string Root { get; } = Directory.CreateTempSubdirectory("machine").FullName;

        public MachineFixture()
        {
            // Both variables are process-wide and are set before any test in the collection runs,
            // so the helpers read the fake machine and write their event log into the same folder.
            Environment.SetEnvironmentVariable("TORRITIX_WMI_ROOT", Root);
            Environment.SetEnvironmentVariable("TORRITIX_EVENTLOG_DIR", Root);
            // The expected values come from these files: PRETTY_NAME and VERSION_ID give the OS
            // name and version, machine-id gives the serial number, and btime gives the boot time
            // in seconds since the Unix epoch.
            Lay("etc/os-release", "NAME=\"Debian GNU/Linux\"\nPRETTY_NAME=\"Debian GNU/Linux 12 (bookworm)\"\nVERSION_ID=\"12\"\n");
            Lay("etc/machine-id", "0123456789abcdef0123456789abcdef\n");
            Lay("proc/stat", "cpu  1 2 3\nbtime 1700000000\n");
            Lay("sys/class/dmi/id/bios_vendor", "Torritix Inc.\n");
        }

        /// <summary>
        /// Parent folders are created as needed and an existing file is overwritten, so a test
        /// changes a machine value by laying the file again.
        /// </summary>
        public void Lay(string relativePath, string content)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }

        public void Dispose() => Directory.Delete(Root, true);
    }

    /// <summary>
    /// The name must match the Collection attribute below; xUnit then builds one MachineFixture for
    /// the collection and passes it to the test class constructor.
    /// </summary>
    [CollectionDefinition("Machine")]
    public class MachineCollection : ICollectionFixture<MachineFixture>
    {
    }

    [Collection("Machine")]
    public class MachineTests
    {
        private readonly MachineFixture _machine;

        public MachineTests(MachineFixture machine) => _machine = machine;

        [Fact]
        public void ServiceTag_FollowsTheManufacturer_AndNeedsASerial()
        {
            var store = new DcfStore();
            var log = new TestLog();
            _machine.Lay("sys/class/dmi/id/product_serial", "7XK2Q13\n");

            // The same store gives a different answer after each rewrite of sys_vendor, so the
            // vendor is read again on every call: the plain serial for Torritix, and MRS-, LEN-
            // and MSC- prefixes for Microsoft, LENOVO and, here, Framework Computer.
            _machine.Lay("sys/class/dmi/id/sys_vendor", "Torritix Inc.\n");
            Assert.Equal("7XK2Q13", store.GetServiceTag(null, log));
            _machine.Lay("sys/class/dmi/id/sys_vendor", "Microsoft Corporation\n");
            Assert.Equal("MRS-7XK2Q13", store.GetServiceTag(null, log));
            _machine.Lay("sys/class/dmi/id/sys_vendor", "LENOVO\n");
            Assert.Equal("LEN-7XK2Q13", store.GetServiceTag(null, log));
            _machine.Lay("sys/class/dmi/id/sys_vendor", "Framework Computer\n");
            Assert.Equal("MSC-7XK2Q13", store.GetServiceTag(null, log));

            File.Delete(Path.Combine(_machine.Root, "sys/class/dmi/id/product_serial"));
            Assert.Null(store.GetServiceTag(null, log));
            Assert.Contains(log.Errors, e => e.Contains("Service tag is unavailable"));
        }

        [Fact]
        public void OperatingSystemDiscovery_ReadsTheMachine()
        {
            WmiOpSysInfo os = WmiOpSysInfo.Discover();

            Assert.Equal(("Debian GNU/Linux 12 (bookworm)", "12", "0123456789abcdef0123456789abcdef"), (os.Name, os.Version, os.SerialNumber));
            // The expectation converts btime to local time, so it holds whatever time zone the
            // test host uses.
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1700000000).LocalDateTime, os.LastBootTime);
        }

        [Fact]
        public void Dpapi_DecryptsWithTheSameEntropy_AndRefusesAnother()
        {
            var dpapi = new DPAPIManager();
            var entropy = new SecureByteArray(Encoding.UTF8.GetBytes("entropy-1"));

            SecureByteArray encrypted = dpapi.EncryptDataUsingEntropy(new SecureByteArray(Encoding.UTF8.GetBytes("secret")), entropy);

            Assert.Equal("secret", Encoding.UTF8.GetString(dpapi.DecryptDataUsingEntropy(encrypted, entropy).ToDecryptedBytes(DataProtectionScope.LocalMachine).Data));
            // ThrowsAny also accepts subclasses of CryptographicException; decrypting with entropy
            // other than the one used to encrypt must fail rather than return other bytes.
            Assert.ThrowsAny<CryptographicException>(() => dpapi.DecryptDataUsingEntropy(encrypted, new SecureByteArray(Encoding.UTF8.GetBytes("entropy-2"))));
        }

        [Fact]
        public void RegistryUtility_SavesEncrypted_ReadsBack_AndDeletes()
        {
            // RegistryWrapper.LocalMachine keeps a single store for the whole process, so this
            // test works under a key path of its own.
            const string path = @"Software\Torritix\Tests\RegistryUtility";
            var registry = new RegistryUtility(RegistryWrapper.LocalMachine, new DPAPIManager());

            registry.SaveDeviceRegisteredInRegistry("TenantUId", "tenant-42", path);

            // Decrypting with the entropy held under path\Tenant gives back the saved value, while
            // the raw value at the same place differs from it, which shows the value was stored
            // encrypted.
            SecureByteArray entropy = registry.GetOrGenerateEntropy(path + @"\Tenant");
            Assert.Equal("tenant-42", registry.RetrieveEncryptedRegistryValue("Tenant", "TenantUId", path, entropy));
            string stored = registry.RetrieveRegistryValue("Tenant", "TenantUId", path);
            Assert.NotEqual("tenant-42", stored);
            // A missing value reads as an empty string through RetrieveRegistryValue, but as null
            // through RetrieveEncryptedRegistryValue once deleted; deleting it again throws
            // ArgumentException.
            Assert.Equal("", registry.RetrieveRegistryValue("Tenant", "Missing", path));

            registry.DeleteRegistryKeys(path + @"\Tenant", "TenantUId");
            Assert.Null(registry.RetrieveEncryptedRegistryValue("Tenant", "TenantUId", path, entropy));
            Assert.Throws<ArgumentException>(() => registry.DeleteRegistryKeys(path + @"\Tenant", "TenantUId"));
            Assert.Throws<ArgumentNullException>(() => registry.RetrieveEncryptedRegistryValue(" ", "TenantUId", path, entropy));
            Assert.Throws<ArgumentNullException>(() => registry.RetrieveRegistryValue("Tenant", "", path));
        }

        private sealed class RecordingEventLogger : IWindowsEventLogger
        {
            public int Entries;

            public void WriteEventLog(EventLogEntryType type, string message) => Entries++;
        }

        [Fact]
        public void PathIntegrity_SanityFlagFromTheRegistry_AndAMissingPathIsNormal()
        {
            var events = new RecordingEventLogger();
            var utility = new SymlinkJunctionUtility(events, new RegistryKeyFactory(), RegistryWrapper.LocalMachine);
            const string install = @"SOFTWARE\TORRITIX\Torritix Remediation\Install";

            // The SanityCheck value under the install key decides IsSanityCheckRequired: "0" gives
            // false and "1" gives true, and "1" stays in the shared store after this test.
            RegistryWrapper.LocalMachine.SetRegKeyString(install, "SanityCheck", "0");
            Assert.False(utility.IsSanityCheckRequired());
            RegistryWrapper.LocalMachine.SetRegKeyString(install, "SanityCheck", "1");
            Assert.True(utility.IsSanityCheckRequired());

            // A path that does not exist counts as normal and writes no event log entry, while an
            // empty path throws.
            Assert.Equal(PathSymlinkJunctionReturn.PathNormal, utility.ValidateCorrectPathSymlinkJunction(Path.Combine(_machine.Root, "no", "such", "path")));
            Assert.Throws<ArgumentNullException>(() => utility.ValidateCorrectPathSymlinkJunction(""));
            Assert.Equal(0, events.Entries);
        }

        [Fact]
        public void AccessRuleComparers_DirectoryRulesAlsoCompareInheritance()
        {
            var directories = new DirectoryAccessRuleComparer();
            var files = new FileSystemAccessRuleComparer();
            Assert.True(directories.Equals(null, null) && files.Equals(null, null));
            if (!OperatingSystem.IsWindows())
            {
                return; // FileSystemAccessRule needs Windows identities.
            }

            // The two rules differ only in InheritanceFlags: the file comparer calls them equal
            // and the directory comparer does not; either comparer gives false when one side is
            // null and true when both are.
            var inherited = new FileSystemAccessRule("Users", FileSystemRights.ReadAndExecute, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow);
            var plain = new FileSystemAccessRule("Users", FileSystemRights.ReadAndExecute, AccessControlType.Allow);
            Assert.False(directories.Equals(inherited, null) || files.Equals(null, plain));
            Assert.True(files.Equals(inherited, plain));
            Assert.False(directories.Equals(inherited, plain));
        }

        [Fact]
        public void EventLogger_AppendsAnEntry()
        {
            // A new GUID makes the message unique, so the check finds this entry even when
            // Application.log holds entries from earlier runs.
            string message = "entry " + Guid.NewGuid();
            new WindowsEventLogger().WriteEventLog(EventLogEntryType.Warning, message);

            // An entry is expected as the type name, a tab, the source TorritixRemediationAgent, a
            // tab and the message, in Application.log in the TORRITIX_EVENTLOG_DIR folder.
            Assert.Contains($"Warning\tTorritixRemediationAgent\t{message}", File.ReadAllText(Path.Combine(_machine.Root, "Application.log")));
        }
    }
}
