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
        // L67: without WMI the OS facts read as not available.
        [Fact]
        public void OsFactsWithoutWmiAreNotAvailable()
        {
            var info = new WMIHelper();
            Assert.Equal("NA", info.OSName);
            Assert.Equal(OSArchitectures.Unknown, info.OSArchitecture);
            Assert.Equal(PlatformArchitectures.Unknown, info.Platform);
            Assert.False(info.Is64BitOS);
        }

        // L66: a failing hardware query is reported as a PelroVanException naming the call.
        [Theory]
        [InlineData("GetDiskDrives")]
        [InlineData("GetDriveInfo")]
        [InlineData("GetBaseBoard")]
        public void HardwareQueryFailureIsWrapped(string method)
        {
            using (var hardware = new HardwareInfo())
            {
                Action call = method == "GetDiskDrives" ? (Action)(() => hardware.GetDiskDrives())
                    : method == "GetDriveInfo" ? (Action)(() => hardware.GetDriveInfo("C:\\"))
                    : () => hardware.GetBaseBoard();
                var ex = Assert.Throws<PelroVanException>(call);
                Assert.Equal(method, ex.MethodName);
                Assert.NotNull(ex.InnerException);
            }
        }

        // L69: the searcher's filter follows the object classes asked for. The constructor needs a
        // domain, so the searcher is made without it.
        [Theory]
        [InlineData(ObjectClass.None, "(objectClass=*)")]
        [InlineData(ObjectClass.User, "(&(objectClass=user)(objectCategory=person))")]
        [InlineData(ObjectClass.Computer | ObjectClass.Group,
            "(|(&(objectClass=group) (objectCategory=group)) (&(objectClass=computer) (objectCategory=computer)) )")]
        public void SearchFilterFollowsObjectClass(ObjectClass objectClass, string filter)
        {
            var searcher = (ActiveDirectorySearcher)FormatterServices.GetUninitializedObject(typeof(ActiveDirectorySearcher));
            GC.SuppressFinalize(searcher);
            searcher.ObjectClass = objectClass;
            Assert.Equal(filter, searcher.Filter);
        }
    }
}
