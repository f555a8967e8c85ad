/*
 * Test-side application metadata service behind IApplicationMetadataService: describes the
 * running instance on this machine and answers metadata queries (XPath) from its metadata document.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.Xml.XPath;
using Pelrovan.Common.Communication.Metadata;
using Pelrovan.Common.Diagnostics;

namespace PelroVan.Common.Tests.Communication
{
    public class ApplicationMetadataService : IApplicationMetadataService
    {
        /// <summary>
        /// Metadata is one shared document: a Metadata root holding two Command elements. It is
        /// static and not readonly, and both GetMetadata overloads read whatever it holds at call
        /// time.
        /// </summary>
        internal static XDocument Metadata = new XDocument(new XElement("Metadata",
            new XElement("Command", new XAttribute("Name", "LoadSourceData")),
            new XElement("Command", new XAttribute("Name", "ProcessCube"))));

        public ApplicationInstanceInfo GetInstanceInfo()
        {
            // Version comes from the assembly that declares IApplicationMetadataService, not from
            // this test assembly.
            return new ApplicationInstanceInfo
            {
                HostName = Dns.GetHostName(),
                MachineName = Environment.MachineName,
                IPAddresses = Dns.GetHostAddresses(Dns.GetHostName()),
                Version = typeof(IApplicationMetadataService).Assembly.GetName().Version.ToString(),
                UserName = Environment.UserName
            };
        }

        public string GetMetadata()
        {
            return Metadata.ToString();
        }

        public string GetMetadata(string xmlMetadataQuery)
        {
            return new XElement("Metadata", Metadata.XPathSelectElements(xmlMetadataQuery)).ToString();
        }
    }
}
