using System;
using System.IO;
using System.ServiceModel;
using Xunit;

namespace PelroVan.Common.Tests.Licensing
{
    /// <summary>
    /// Hosts the refusing stand-ins of stubs/LicenseServices in this process (fixed loopback ports)
    /// and keeps what they print, one line per refused call.
    /// </summary>
    public sealed class LicenseServicesFixture : IDisposable
    {
        private readonly ServiceHost[] m_hosts;
        private readonly StringWriter m_output = new StringWriter();
        private readonly TextWriter m_console = Console.Out;

        public LicenseServicesFixture()
        {
            Console.SetOut(TextWriter.Synchronized(m_output));
            m_hosts = Stubs.LicenseServices.Program.Open();
        }

        public string Refusals
        {
            get { return m_output.ToString(); }
        }

        public void Dispose()
        {
            foreach (ServiceHost host in m_hosts)
            {
                host.CloseSafe();
            }
            Console.SetOut(m_console);
        }
    }

    [CollectionDefinition("License services")]
    public class LicenseServicesCollection : ICollectionFixture<LicenseServicesFixture>
    {
    }
}
