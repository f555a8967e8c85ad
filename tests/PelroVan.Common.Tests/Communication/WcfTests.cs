/*
 * Tests the WCF layer against real hosts. A class fixture opens CommandService and
 * ApplicationMetadataService hosts from config files once for the whole class. The tests reach
 * these hosts through a ClientContainer that reads a client config, and through typed proxies over
 * NetTcpBinding without security. They compare the proxies' answers with local service instances
 * and check which config entry ConfigServiceHost applies. The fixed localhost addresses must agree
 * with the config files.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using Pelrovan.Common.Communication;
using Pelrovan.Common.Communication.Command;
using Pelrovan.Common.Communication.Metadata;
using Xunit;

namespace PelroVan.Common.Tests.Communication
{
    /// <summary>
    /// Hosts both test services from their own config files, as a server program would.
    /// </summary>
    public sealed class ServiceHosts : IDisposable
    {
        public readonly ConfigServiceHost Command;
        public readonly ConfigServiceHost Metadata;

        /// <summary>
        /// xUnit builds this fixture once before the first WcfTests test and disposes it after the
        /// last one. Both hosts are open before any test runs.
        /// </summary>
        public ServiceHosts()
        {
            Command = ConfigServiceHost.Create(typeof(CommandService), WcfTests.ConfigPath("command.service.config"));
            Command.Open();
            Metadata = ConfigServiceHost.Create(typeof(ApplicationMetadataService), WcfTests.ConfigPath("metadata.service.config"));
            Metadata.Open();
        }

        public void Dispose()
        {
            Command.Close();
            Metadata.Close();
        }
    }

    public class WcfTests : IClassFixture<ServiceHosts>
    {
        internal static string ConfigPath(string file)
        {
            // The config files are read from a Communication folder under the test output
            // directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Communication", file);
        }

        /// <summary>
        /// These addresses must match the endpoints in the service config files;
        /// HostAppliesOnlyTheServiceNamedInItsFile checks the command address against its config.
        /// </summary>
        private static readonly EndpointAddress CommandAddress = new EndpointAddress("net.tcp://localhost:47311/CommandService");
        private static readonly EndpointAddress MetadataAddress = new EndpointAddress("net.tcp://localhost:47312/ApplicationMetadataService");

        // Services hosted from their config files, clients made and released by a container
        // reading the client config file.
        [Fact]
        public void ContainerClientsReachHostedServicesAndAreReleased()
        {
            ICommandService command;
            IApplicationMetadataService metadata;
            using (var container = new ClientContainer(ConfigPath("client.config")))
            {
                command = container.ResolveClient<ICommandService>();
                // The second client is resolved with the config path given explicitly. The test
                // expects it to work like the first.
                metadata = container.ResolveClient<IApplicationMetadataService>(ConfigPath("client.config"));

                // The hosted service starts echo without the shell, so an echo program must exist
                // on the machine. The Result element's value is the trimmed output.
                Assert.Equal("hello", XElement.Parse(command.Execute("<Command File=\"echo\" Arguments=\"hello\"/>")).Value);
                Assert.Equal(Dns.GetHostName(), metadata.GetInstanceInfo().HostName);

                // Release closes only the given client; the metadata client stays open until the
                // container is disposed.
                container.Release(command);
                Assert.Equal(CommunicationState.Closed, ((ICommunicationObject)command).State);
                Assert.Equal(CommunicationState.Opened, ((ICommunicationObject)metadata).State);
            }
            Assert.Equal(CommunicationState.Closed, ((ICommunicationObject)metadata).State);
        }

        [Fact]
        public void HostAppliesOnlyTheServiceNamedInItsFile()
        {
            // The metadata config does not name CommandService, so a host built from it gets no
            // endpoints instead of borrowing another service's.
            var unnamed = ConfigServiceHost.Create(typeof(CommandService), ConfigPath("metadata.service.config"));
            Assert.Empty(unnamed.Description.Endpoints);

            // The third argument names the service entry to read from the config, and that entry
            // yields exactly the command endpoint.
            var named = ConfigServiceHost.Create(typeof(CommandService), ConfigPath("command.service.config"),
                "PelroVan.Common.Tests.Communication.CommandService");
            Assert.Equal(CommandAddress, named.Description.Endpoints.Single().Address);
        }

        // The command proxy hands back the service's answers: a command run, the commands still running
        // (asked from a second proxy while the first waits) and a kill.
        [Fact]
        public void CommandProxyExecutesListsAndKills()
        {
            using (var runner = new CommandServiceProxy(new NetTcpBinding(SecurityMode.None), CommandAddress))
            using (var monitor = new CommandServiceProxy(new NetTcpBinding(SecurityMode.None), CommandAddress))
            {
                string echo = "<Command File=\"echo\" Arguments=\"hello\"/>";
                // A local CommandService runs the same command, so the remote result must equal it
                // character for character.
                Assert.Equal(new CommandService().Execute(echo), runner.Execute(echo));

                // The service runs sleep for 30 seconds inside this call. The second proxy's calls
                // must be served while it runs, which the service's concurrent setting allows.
                IAsyncResult running = runner.BeginExecute("<Command File=\"sleep\" Arguments=\"30\"/>", null, null);
                // Polls until the service lists a running process; FirstOrDefault gives null while
                // there is none.
                var listed = Wait(() => monitor.EndGetCommandProcesses(monitor.BeginGetCommandProcesses(null, null)).FirstOrDefault());
                Assert.True(monitor.EndKillCommandProcess(monitor.BeginKillCommandProcess(listed.ProcessId, null, null)));
                // Killing the process ends the pending Execute, which still returns a Result
                // element. The exit code is not checked.
                Assert.StartsWith("<Result", runner.EndExecute(running));
            }
        }

        // The metadata proxy hands back the service's description of the instance and its answers.
        [Fact]
        public void MetadataProxyAnswers()
        {
            using (var proxy = new ApplicationMetadataProxy(new NetTcpBinding(SecurityMode.None), MetadataAddress))
            {
                var service = new ApplicationMetadataService();
                Assert.Equal(service.GetInstanceInfo().HostName, proxy.GetInstanceInfo().HostName);
                // The whole metadata document and one query result must arrive unchanged through
                // the proxy.
                Assert.Equal(service.GetMetadata(), proxy.GetMetadata());
                string query = "//Command[@Name='ProcessCube']";
                Assert.Equal(service.GetMetadata(query), proxy.GetMetadata(query));
            }
        }

        /// <summary>
        /// Polls up to 100 times, 100 ms apart, for about 10 seconds in all. It returns the first
        /// non-null value or throws TimeoutException.
        /// </summary>
        private static T Wait<T>(Func<T> poll) where T : class
        {
            for (int i = 0; i < 100; i++)
            {
                T value = poll();
                if (value != null)
                {
                    return value;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException();
        }
    }
}
