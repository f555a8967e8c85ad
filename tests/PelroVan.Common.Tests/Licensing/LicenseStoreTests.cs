/*
 * Tests the local licence store (ApplicationLicenseManager), its WCF proxy,
 * PelroVanFileLicenseProvider and PelroVanLicense's own expiry, checksum and level checks. Each
 * test instance creates a fresh temp folder and Dispose deletes it. WriteUnsignedLicense
 * serializes a licence whose checksum never matches, so every read that checks the checksum is
 * refused, while a read with the check turned off returns the stored fields. FreeTcpPort is also
 * used by ActivationTests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Pelrovan.Common;
using Pelrovan.Common.Licensing;
using PelroVan.Common.Licensing;
using Xunit;

namespace PelroVan.Common.Tests.Licensing
{
    /// <summary>
    /// The local licence store, its WCF client, and the licence's own checks. No valid
    /// licence exists here: files are written with a checksum that does not match.
    /// </summary>
    public class LicenseStoreTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "pv-licences-" + Guid.NewGuid().ToString("N"));

        public LicenseStoreTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// The licence is written to "&lt;userId&gt;.pbl" with PelroVanLicense's known types, and
        /// the given checksum is stored unchanged, null included.
        /// </summary>
        private PelroVanLicense WriteUnsignedLicense(string userId, byte[] checkSum)
        {
            PelroVanLicense license = new PelroVanLicense { UserId = userId, LicenseType = "Customer", CheckSum = checkSum };
            license.LicensedProducts.Add(new LicensedProduct { AxaptaProductId = "P1", PropertyString = "Count=5;", ProductType = ProductType.DATASOURCES });
            license.SerializeContractToFile(Path.Combine(m_folder, userId + ".pbl"), PelroVanLicense.GetKnownTypes());
            return license;
        }

        [Fact]
        public void Store_lists_no_licence_and_refuses_to_activate_one_with_a_bad_checksum()
        {
            WriteUnsignedLicense("tampered", new byte[32]);
            // A user id whose licence fails the check makes the constructor throw; with "missing"
            // it constructs and finds nothing active.
            Assert.Throws<PelroVanException>(() => new ApplicationLicenseManager(m_folder, "tampered"));
            using (ApplicationLicenseManager manager = new ApplicationLicenseManager(m_folder, "missing"))
            {
                Assert.Empty(manager.GetLicenses());
                Assert.Empty(manager.GetLicenseUserIdList());
                // GetLicenses leaves the tampered licence out, yet LicenseExists still reports its
                // file.
                Assert.True(manager.LicenseExists("tampered"));
                Assert.Throws<PelroVanException>(() => manager.SetActiveLicense("tampered"));
                Assert.Throws<PelroVanException>(() => manager.SetActiveLicense("missing"));
                // After both refusals there is still no active licence.
                Assert.Null(manager.GetActiveLicenseUserId());
                Assert.Null(manager.GetActiveLicense());
            }
        }

        [Fact]
        public void Remote_store_client_gets_the_same_answers_over_wcf()
        {
            WriteUnsignedLicense("tampered", null);
            string address = "net.tcp://127.0.0.1:" + FreeTcpPort() + "/AppLicenseManager";
            using (ApplicationLicenseManager manager = new ApplicationLicenseManager(m_folder))
            {
                // Given an instance, the ServiceHost serves every call with that same manager
                // object.
                ServiceHost host = new ServiceHost(manager);
                host.AddServiceEndpoint(typeof(IAppLicenseManagerService), new NetTcpBinding(SecurityMode.None), address);
                host.Open();
                AppLicenseManagerProxy proxy = new AppLicenseManagerProxy(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address));
                try
                {
                    Assert.Empty(proxy.GetLicenseUserIdList());
                    Assert.True(proxy.LicenseExists("tampered"));
                    // The manager's refusal reaches the client as a FaultException.
                    Assert.ThrowsAny<FaultException>(() => proxy.SetActiveLicense("tampered"));
                    Assert.Null(proxy.GetActiveLicenseUserId());
                }
                finally
                {
                    proxy.CloseSafe();
                    host.CloseSafe();
                }
            }
        }

        [Theory]
        [InlineData("missing")]
        [InlineData("../outside")]
        [InlineData("tampered")]
        public void Reading_a_licence_refuses_missing_outside_and_tampered_files(string licenseId)
        {
            // Every case writes the same tampered file, so ReadFromFile on it throws in each case
            // as well.
            WriteUnsignedLicense("tampered", new byte[] { 1, 2, 3 });
            PelroVanFileLicenseProvider provider = new PelroVanFileLicenseProvider(m_folder);

            Assert.Throws<PelroVanException>(() => provider.ReadLicense(licenseId));
            // The check flag is true, so the checksum check is requested and a name outside the
            // folder is refused as well.
            Assert.Throws<PelroVanException>(() => provider.ReadLicense(licenseId, true));
            Assert.Throws<PelroVanException>(() => PelroVanFileLicenseProvider.ReadFromFile(Path.Combine(m_folder, "tampered.pbl")));
        }

        [Fact]
        public void Reading_without_the_checksum_check_returns_the_stored_fields()
        {
            PelroVanLicense written = WriteUnsignedLicense("unchecked", null);

            // Passing false skips the checksum check, so the mismatched licence is read back.
            PelroVanLicense read = new PelroVanFileLicenseProvider(m_folder).ReadLicense("unchecked", false);

            Assert.Equal("unchecked", read.UserId);
            // The expiry date must survive the round trip whatever value it holds.
            Assert.Equal(written.ExpiryDate, read.ExpiryDate);
            Assert.Equal("Count=5;", Assert.Single(read.LicensedProducts).PropertyString);
            // The licence was read, but its checksum still fails when checked on request.
            Assert.False(read.ValidateChecksum());
        }

        [Fact]
        public void Removing_a_licence_outside_the_folder_is_refused()
        {
            // The target file sits beside the temp folder, where "../" plus its name leads from
            // inside the folder.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(m_folder), Path.GetFileName(m_folder) + "-victim.pbl"), "x");
            using (ApplicationLicenseManager manager = new ApplicationLicenseManager(m_folder))
            {
                Assert.Throws<PelroVanException>(() => manager.RemoveLicense("../" + Path.GetFileName(m_folder) + "-victim"));
            }
            // Runs after the manager is disposed, so it deletes the file that RemoveLicense was
            // refused.
            File.Delete(Path.Combine(Path.GetDirectoryName(m_folder), Path.GetFileName(m_folder) + "-victim.pbl"));
        }

        [Theory]
        [InlineData(null, true, false)]
        [InlineData(-1, true, false)]
        [InlineData(10, false, true)]
        [InlineData(60, false, false)]
        public void Expiry_and_expiry_warning(int? daysLeft, bool expired, bool warning)
        {
            PelroVanLicense license = new PelroVanLicense();
            // A null daysLeft gives default(DateTime), which counts as expired. The extra hour
            // keeps the time left just above a whole number of days, so 10 days plus an hour is
            // counted as 10.
            license.ExpiryDate = daysLeft.HasValue ? DateTime.UtcNow.AddDays(daysLeft.Value).AddHours(1) : default(DateTime);
            int remainingDays;

            Assert.Equal(expired, license.IsExpired());
            Assert.Equal(warning, license.ExpiryWarning(out remainingDays));
            // daysLeft.Value is read only when not expired, so the null case never reaches it;
            // expired licences report 0 days.
            Assert.Equal(expired ? 0 : daysLeft.Value, remainingDays);
        }

        [Fact]
        public void Checksum_fails_when_missing_or_not_matching()
        {
            PelroVanLicense license = new PelroVanLicense();
            // A null, an empty or a non-matching checksum all fail.
            Assert.False(license.ValidateChecksum());
            license.CheckSum = new byte[0];
            Assert.False(license.ValidateChecksum());
            license.CheckSum = new byte[32];
            Assert.False(license.ValidateChecksum());
        }

        [Fact]
        public void Level_is_read_from_the_licence_type()
        {
            // Lower-case "customer" still maps to LicenseLevel.Customer.
            Assert.Equal(LicenseLevel.Customer, new PelroVanLicense { LicenseType = "customer" }.LicenseLevel);
        }

        internal static int FreeTcpPort()
        {
            // Port 0 lets the operating system choose a free loopback port. It is read from
            // LocalEndpoint and then released by Stop before the caller binds it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
