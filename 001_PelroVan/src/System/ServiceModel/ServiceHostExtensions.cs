/*
 * Shuts down a WCF service host the same way as the client helper: Abort when faulted, because a
 * faulted host cannot complete Close, and an orderly Close otherwise.
 */
using System.ServiceModel;

namespace System.ServiceModel
{
    public static class ServiceHostExtensions
    {
        /// <summary>
        /// Calls Close() method on ServiceHost or calls Abort() if CommunicationState is faulted.
        /// </summary>
        public static void CloseSafe(this ServiceHost serviceHost)
        {
            if (serviceHost.State == CommunicationState.Faulted)
            {
                serviceHost.Abort();
            }
            else
            {
                serviceHost.Close();
            }
        }
    }
}
