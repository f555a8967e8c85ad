/*
 * Holds the request text that DiscoveryClient broadcasts and the prefix it expects at the start of
 * every server reply.
 */
namespace Pelrovan.Common.Communication.Network
{
    class DiscoveryMessageConstants
    {
        public static string DiscoveryRequest = "PB_DiscoveryRequest";
        public static string DiscoveryReply = "PB_DiscoveryReply";

        public DiscoveryMessageConstants()
        {

        }
    }
}
