/*
 * Checks that the licensing web service clients for activation, licence fetch, background
 * monitoring and usage reporting reach their endpoints and handle a refusing server. A refused
 * session start reports LicenseNotFound, licence fetches raise FaultException<ExceptionDetail>,
 * and monitoring raises no event. The Collection attribute shares one LicenseServicesFixture
 * across these tests, and its Refusals list records which calls the server turned down.
 */
using System;
using System.ServiceModel;
using System.Threading;
using Pelrovan.Common.Licensing;
using Pelrovan.Common.Licensing.Monitoring;
using Pelrovan.Common.Licensing.WebServices;
using PelroVan.Common.Licensing;
using Xunit;

namespace PelroVan.Common.Tests.Licensing
{
    /// <summary>
    /// The web service clients reach the refusing stand-ins and come back refused.
    /// </summary>
    [Collection("License services")]
    public class WebServiceTests
    {
        /// <summary>
        /// The shared fixture; its Refusals collection is read to see which calls the server
        /// refused.
        /// </summary>
        private readonly LicenseServicesFixture m_services;

        public WebServiceTests(LicenseServicesFixture services)
        {
            m_services = services;
        }

        [Fact]
        public void Online_activation_is_refused()
        {
            ProductActivationServiceClient client = new ProductActivationServiceClient();
            // The session start is refused, yet ActivateProduct is still called and returns a
            // result rather than throwing.
            Assert.Equal(LicenseAuthenticationStatus.LicenseNotFound, client.StartSession("user-43", "password"));

            ProductActivationResult result = client.ActivateProduct("product-43", Guid.NewGuid());
            client.EndSession();

            // A refused activation carries ProductNotLicensed and no activation key.
            Assert.Equal(ProductActivationStatus.ProductNotLicensed, result.ActivationStatus);
            Assert.Null(result.ActivationKey);
        }

        [Fact]
        public void Licence_fetch_is_refused()
        {
            LicenseServiceClient client = new LicenseServiceClient();

            Assert.Equal(LicenseAuthenticationStatus.LicenseNotFound, client.StartSession("user-44", "password"));
            // Both the session-bound fetch and the forced fetch surface the server's refusal as a
            // fault.
            Assert.Throws<FaultException<ExceptionDetail>>(() => client.GetPelroVanLicense());
            Assert.Throws<FaultException<ExceptionDetail>>(() => client.ForceGetPelroVanLicense("user-44", null));
        }

        [Fact]
        public void Licence_monitoring_reports_no_change_when_the_server_refuses()
        {
            LicenseDefinitionCheckedEventArgs checkedArgs = null;
            LicenseMonitoringService monitor = new LicenseMonitoringService();
            // Captures the LicenseDefinitionChecked event; it must stay null, because a refused
            // login changes no licence definition.
            monitor.LicenseDefinitionChecked += (sender, e) => checkedArgs = e;

            // Enqueueing a licence is enough for the monitoring service to check it in the
            // background; no other call starts the check.
            monitor.MonintoringCandidates.Enqueue(new PelroVanLicense { UserId = "user-45", Password = "password" });
            // Polls up to 100 times at 100 ms, about ten seconds in all, until the server has
            // recorded the refused login.
            for (int wait = 0; wait < 100 && !m_services.Refusals.Contains("refused Login (user-45)"); wait++)
            {
                Thread.Sleep(100);
            }
            // An extra half second lets any event raised after the refusal arrive before
            // checkedArgs is tested.
            Thread.Sleep(500);

            Assert.Contains("refused Login (user-45)", m_services.Refusals);
            Assert.Null(checkedArgs);
            monitor.Dispose();
        }

        [Fact]
        public void Usage_report_is_refused()
        {
            // Report is static. ThrowsAny also accepts types derived from FaultException, and the
            // fault message is expected to begin with "Refused".
            FaultException fault = Assert.ThrowsAny<FaultException>(() => ProductUsageStatisticsServiceClient.Report("product-48", "user-48", "<ProductUsageStatisticsData />"));

            Assert.StartsWith("Refused", fault.Message);
        }
    }
}
