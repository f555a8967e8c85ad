using System;
using System.Runtime.Serialization;
using Pelrovan.Common;
using Pelrovan.Common.Device;
using Pelrovan.Common.DirectoryServices;
using Pelrovan.Common.OS;
using Xunit;

namespace PelroVan.Common.Tests.Interop
{
    /// <summary>
    /// WMI, Windows services and Active Directory are not on this machine (Mono throws
    /// NotImplementedException); these tests hold the rules the code keeps around them.
    /// </summary>
    public class HostInfoTests
    {
        // Without WMI the OS facts read as not available.
        [Fact]
        public void OsFactsWithoutWmiAreNotAvailable()
        {
            var info = new WMIHelper();
            Assert.Equal("NA", info.OSName);
            Assert.Equal(OSArchitectures.Unknown, info.OSArchitecture);
            Assert.Equal(PlatformArchitectures.Unknown, info.Platform);
            Assert.False(info.Is64BitOS);
        }

        // A failing hardware query is reported as a PelroVanException naming the call.
        [Fact]
        public void HardwareQueryFailureIsWrapped()
        {
            using (var hardware = new HardwareInfo())
            {
                var ex = Assert.Throws<PelroVanException>(() => hardware.GetDiskDrives());
                Assert.Equal("GetDiskDrives", ex.MethodName);
                Assert.NotNull(ex.InnerException);
            }
        }

        // The searcher's filter follows the object classes asked for. The constructor needs a
        // domain, so the searcher is made without it.
        [Fact]
        public void SearchFilterFollowsObjectClass()
        {
            var searcher = (ActiveDirectorySearcher)FormatterServices.GetUninitializedObject(typeof(ActiveDirectorySearcher));
            GC.SuppressFinalize(searcher);
            searcher.ObjectClass = ObjectClass.Computer | ObjectClass.Group;
            Assert.Equal("(|(&(objectClass=group) (objectCategory=group)) (&(objectClass=computer) (objectCategory=computer)) )", searcher.Filter);
        }
    }
}
