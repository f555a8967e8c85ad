/*
 * Tests the TCP and UDP communication classes on this machine. Files and licence data go from
 * NetworkStreamClient to NetworkStreamListener, and the tests check the payload, the content-type
 * string, the acknowledgement result and how a failed connection is reported. The same group
 * covers UDP discovery between DiscoveryServer and DiscoveryClient, plus how PayloadBuilder reads,
 * writes and rejects payload text. Each exchange waits at most 10 seconds on an event.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Pelrovan.Common;
using Pelrovan.Common.Communication.Network;
using Xunit;

namespace PelroVan.Common.Tests.Communication
{
    public class NetworkTests
    {
        /// <summary>
        /// Binding port 0 lets the OS choose a free port; the probe is stopped so the test can take
        /// that port. Another process could take it in between. Discover also reuses the number for
        /// UDP.
        /// </summary>
        internal static int FreeTcpPort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Starts a fresh listener on the port, runs the send on the test thread and waits up to 10
        /// seconds for DataReceived. Disposing the listener frees the port, so the next call can
        /// listen on it again.
        /// </summary>
        private static DataStreamReceivedEventArgs Receive(int port, Func<bool> send)
        {
            DataStreamReceivedEventArgs received = null;
            var done = new ManualResetEventSlim();
            using (var listener = new NetworkStreamListener(port))
            {
                // The handler keeps the arguments and releases the wait below.
                listener.DataReceived += (s, e) => { received = e; done.Set(); };
                listener.Start();
                Assert.True(send());
                Assert.True(done.Wait(10000));
            }
            return received;
        }

        // A file and a licence blob sent over TCP to a listener on this machine (it listens on
        // the host name's first address).
        [Fact]
        public void FileAndLicenceReachTheListener()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "dataflow export");
            int port = FreeTcpPort();

            // The client is built with the host name and port and sends straight away. Per the
            // test's own note, the listener uses the host name's first address, so the client must
            // target the host name and not loopback.
            var fileArgs = Receive(port, () =>
            {
                using (var client = new NetworkStreamClient(0, Dns.GetHostName(), port))
                    return client.SendFile(file);
            });
            Assert.Equal("dataflow export", Encoding.UTF8.GetString(fileArgs.Data));
            // Each entry ends with ';', and ContentName is the full temp file path.
            Assert.Equal("ContentType=File;ContentName=" + file + ";", fileArgs.ContentTypeString);

            byte[] blob = { 1, 2, 3, 250 };
            var licenceArgs = Receive(port, () =>
            {
                // This client has no fixed destination; SendLicenseTo names the host and port for
                // this one call.
                using (var client = new NetworkStreamClient(0))
                    return client.SendLicenseTo(blob, Dns.GetHostName(), port);
            });
            // Every byte, including 250, arrives unchanged.
            Assert.Equal(blob, licenceArgs.Data);
            Assert.Equal("ContentType=License;", licenceArgs.ContentTypeString);
            File.Delete(file);
        }

        // The client reports whether the listener acknowledged the data, and the same client and
        // listener go on to the next send after a handler failed.
        [Fact]
        public void ClientReadsTheAcknowledgementAndSendsAgain()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "dataflow export");
            int port = FreeTcpPort();
            int calls = 0;
            string received = null;
            using (var listener = new NetworkStreamListener(port))
            using (var client = new NetworkStreamClient(0, Dns.GetHostName(), port))
            {
                listener.DataReceived += (s, e) =>
                {
                    // The first delivery throws inside the handler, so the first send should
                    // report false. The second delivery is handled, and the second send should
                    // report true.
                    if (++calls == 1)
                        throw new IOException("disk full");
                    received = Encoding.UTF8.GetString(e.Data);
                };
                listener.Start();
                Func<bool> send = () =>
                {
                    // The send runs on a task with a 10-second limit, so a send that is never
                    // answered fails the test instead of hanging it.
                    var sent = Task.Run(() => client.SendFile(file));
                    Assert.True(sent.Wait(10000));
                    return sent.Result;
                };
                Assert.False(send());
                Assert.True(send());
            }
            Assert.Equal("dataflow export", received);
            File.Delete(file);
        }

        // Setting an entry rewrites it in place, also when the string's last entry has no ';'.
        [Theory]
        [InlineData("ContentType=File;ContentName=a.txt")]
        [InlineData("ContentType=File")]
        public void ContentNameIsRewrittenAfterAnEntryWithoutSemicolon(string text)
        {
            // ContentTypeStringBuilder is not public, so the test reaches it and its string
            // constructor through reflection. Renaming the type or changing the constructor breaks
            // this test.
            var type = typeof(NetworkStreamClient).Assembly.GetType("Pelrovan.Common.Communication.Network.ContentTypeStringBuilder");
            object builder = Activator.CreateInstance(type, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { text }, null);
            type.GetProperty("ContentName").SetValue(builder, "b.txt");
            // In both rows, the string "ContentType=File" and the string that also carries
            // ContentName=a.txt become "ContentType=File;ContentName=b.txt;".
            Assert.Equal("ContentType=File;ContentName=b.txt;", builder.ToString());
        }

        [Fact]
        public void SendingToNoListenerIsWrapped()
        {
            using (var client = new NetworkStreamClient(0))
            {
                var ex = Assert.Throws<PelroVanException>(() => client.SendLicenseTo(new byte[] { 1 }, IPAddress.Loopback, FreeTcpPort()));
                Assert.Equal("SendLicenseData", ex.MethodName);
                Assert.Contains("127.0.0.1", ex.PelroVanMessage);
                Assert.IsAssignableFrom<SocketException>(ex.InnerException);
            }
        }

        // A client finds the server on this machine by UDP and reads its payload.
        [Fact]
        public void DiscoveryFindsServerAndPayload()
        {
            // ToString joins the replying host name with the server and database parts, giving
            // "host [SQL01].[pbSol1]".
            DiscoveryDataEventArg reply = Discover(() => PayloadBuilder.CreatePayload("Studio", "6.2", "SQL01", "pbSol1"));

            Assert.Equal(Dns.GetHostName(), reply.HostName);
            var payload = new PayloadBuilder(reply.Payload);
            Assert.Equal("Studio", payload.AppType);
            Assert.Equal("6.2", payload.AppVersion);
            Assert.Equal(Dns.GetHostName() + " [SQL01].[pbSol1]", reply.ToString());
        }

        // A reply longer than the client's 4096-byte buffer is read whole.
        [Fact]
        public void DiscoveryReadsAReplyLargerThanItsBuffer()
        {
            // Six thousand characters is more than the client's 4096-byte buffer, so the reply
            // must be read in more than one piece.
            string payload = new string('x', 6000);
            Assert.Equal(payload, Discover(() => payload).Payload);
        }

        // A discovery server on a free port answers with the payload; the client's first reply.
        private static DiscoveryDataEventArg Discover(Func<string> payload)
        {
            // The port is probed over TCP and used for UDP.
            int port = FreeTcpPort();
            DiscoveryDataEventArg reply = null;
            var done = new ManualResetEventSlim();
            using (var server = new DiscoveryServer(port))
            using (var client = new DiscoveryClient(port))
            {
                // The server's reply payload is whatever this handler returns.
                server.BroadcastReceived += payload;
                server.Start();
                // The request goes to loopback instead of a broadcast address, so only the server
                // on this machine receives it.
                client.BroadcastAddress = IPAddress.Loopback;
                client.DiscoveryReply += (s, e) => { reply = e; done.Set(); };
                client.Start();
                client.SendDiscoveryMessageRequest();
                // The wait ends at the first reply; later replies would overwrite reply.
                Assert.True(done.Wait(10000));
                Assert.True(client.HasResponse);
            }
            return reply;
        }

        [Fact]
        public void PayloadDataReadsBackAsWritten()
        {
            var builder = new PayloadBuilder("Studio", "6.2", "SQL01", "pbSol1");
            builder.Data = new XElement("Module", new XAttribute("Id", 7));

            // Parsing the payload text brings back the Data element that was set on the builder.
            var read = new PayloadBuilder(builder.Payload);
            Assert.Equal("Module", read.Data.Name.LocalName);

            read.AppVersion = "6.3";
            // Setting AppVersion rewrites the stored payload, and only the version text changes:
            // 6.2 becomes 6.3.
            Assert.Equal(builder.Payload.Replace("6.2", "6.3"), read.Payload);
        }

        [Theory]
        [InlineData("not xml")]
        [InlineData("")]
        public void UnreadablePayloadClearsValues(string text)
        {
            var builder = new PayloadBuilder("Studio", "6.2", "SQL01", "pbSol1");
            // Unparseable or empty text clears every value, and Payload itself reads back as null.
            builder.Payload = text;
            Assert.Null(builder.AppType);
            Assert.Null(builder.Database);
            Assert.Null(builder.Payload);
        }
    }
}
