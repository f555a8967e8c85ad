/*
 * Checks that licence passwords and activation keys are refused and that activation through
 * ApplicationActivationService, its WCF proxy and ProductActivationRegister never succeeds. Each
 * test instance gets its own temp folder, and Dispose deletes the folder if a test created it. The
 * WCF test hosts the service on a free loopback port taken from LicenseStoreTests.FreeTcpPort. A
 * server-side exception reaches the proxy as a FaultException.
 */
using System;
using System.IO;
using System.ServiceModel;
using Pelrovan.Common;
using Pelrovan.Common.Licensing;
using Pelrovan.Common.Licensing.ProductActivation;
using Xunit;

namespace PelroVan.Common.Tests.Licensing
{
    /// <summary>
    /// Licence passwords and activation keys are refused; the local activation
    /// register reports not activated.
    /// </summary>
    public class ActivationTests : IDisposable
    {
        /// <summary>
        /// The folder is not created here, which is why Dispose first checks that it exists.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "pv-activation-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_folder))
            {
                Directory.Delete(m_folder, true);
            }
        }

        [Fact]
        public void Licence_password_is_refused()
        {
            Assert.False(LicensePasswordGenerator.ComparePasswords("password", "cGFzc3dvcmQ="));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("ABCD")]
        [InlineData("ABCD-12x")]
        [InlineData("ABCD-EFGH-1234")]
        public void Activation_key_is_refused(string key)
        {
            // Null, too short, badly formed and three-part keys must all be refused.
            Assert.False(ProductKeyValidator.IsKeyValid(key));
        }

        [Fact]
        public void Local_activation_register_reports_not_activated_and_refuses_a_bad_key()
        {
            // Arguments are the folder, licence user id, product id and version.
            ApplicationActivationService service = new ApplicationActivationService(m_folder, "user-46", "product-46", "1.0");
            bool activated = false;
            // The flag shows that ApplicationActivated is never raised by the refused activation.
            service.ApplicationActivated += (sender, e) => activated = true;

            Assert.Equal(ProductActivationStatus.NotActivated, service.GetStatus());
            Assert.Equal(ProductActivationStatus.NotActivated, service.Activate("ABCD-1234", Guid.NewGuid()));
            Assert.Equal(ProductActivationStatus.NotActivated, service.GetStatus());
            // Assert.Throws needs the exact type Exception, not a subclass of it.
            Assert.Throws<Exception>(() => service.GetActivationIdentifier());
            Assert.False(activated);
            // The failed activation must leave no register file in the folder.
            Assert.False(new ProductActivationRegister(m_folder, "1.0").RegisterFileExists());
        }

        [Fact]
        public void Activation_manager_client_gets_the_same_answers_over_wcf()
        {
            string address = "net.tcp://127.0.0.1:" + LicenseStoreTests.FreeTcpPort() + "/AppActivationManager";
            ServiceHost host = new ServiceHost(new ApplicationActivationService(m_folder, "user-46", "product-46", "1.0"));
            host.AddServiceEndpoint(typeof(IAppActivationManagerService), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            AppActivationManagerProxy proxy = new AppActivationManagerProxy(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address));
            try
            {
                Assert.Equal(ProductActivationStatus.NotActivated, proxy.GetStatus());
                Assert.Equal(ProductActivationStatus.NotActivated, proxy.Activate("ABCD-1234", Guid.NewGuid()));
                // ThrowsAny also accepts subclasses such as FaultException<T>.
                Assert.ThrowsAny<FaultException>(() => proxy.GetActivationIdentifier());
            }
            finally
            {
                // Closing in finally shuts the channel and the host even when an assertion fails;
                // the proxy closes before the host it talks to.
                proxy.CloseSafe();
                host.CloseSafe();
            }
        }

        [Fact]
        public void Without_an_active_licence_nothing_is_activated_or_deactivated()
        {
            // A null user id means there is no active licence.
            ApplicationActivationService service = new ApplicationActivationService(m_folder, null, "product-46", "1.0");

            Assert.Equal(ProductActivationStatus.NotActivated, service.GetStatus());
            Assert.Equal(ProductActivationStatus.NotActivated, service.Activate("ABCD-1234", Guid.NewGuid()));
            Assert.Throws<Exception>(() => service.Deactivate());
        }

        [Fact]
        public void Register_refuses_a_bad_key_and_reads_a_foreign_or_corrupt_file_as_empty()
        {
            ProductActivationRegister register = new ProductActivationRegister(m_folder, "1.0");
            // The refused key writes nothing, so GetProductKey finds no file and UnregisterProduct
            // has nothing to remove.
            Assert.Throws<Exception>(() => register.RegisterProduct("product-46", "user-46", "ABCD-1234", Guid.NewGuid()));
            Assert.Throws<FileNotFoundException>(() => register.GetProductKey("product-46", "user-46"));
            Assert.False(register.UnregisterProduct("product-46", "user-46"));

            // Writes the same mapping under both register file names. The register must see that a
            // file exists yet report no registration, list nothing and refuse to give an
            // identifier.
            Directory.CreateDirectory(m_folder);
            foreach (string name in new[] { "ACT.pba", "SYS_ACT.pba" })
            {
                File.WriteAllText(Path.Combine(m_folder, name), "<ActivationMappings><ActivationMapping ProductId=\"product-46\" LicenseUserId=\"user-46\" ProductKey=\"ABCD-1234\" /></ActivationMappings>");
            }
            Assert.True(register.RegisterFileExists());
            Assert.False(register.IsProductRegistered("product-46", "user-46"));
            Assert.Empty(register.GetLicensesRegistrations("product-46"));
            Assert.Throws<PelroVanException>(() => register.GetActivationIdentifier("product-46", "user-46"));
        }
    }
}
