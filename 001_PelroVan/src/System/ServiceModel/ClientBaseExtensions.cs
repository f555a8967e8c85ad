/*
 * Closes a WCF client channel in the way its state allows. Close on a faulted channel throws, so a
 * faulted channel is aborted and dropped at once; any other state closes in order.
 */
using System.ServiceModel;

namespace System.ServiceModel
{
    public static class ClientBaseExtensions
    {
        /// <summary>
        /// Calls Close() method on ClientBase or calls Abort() if CommunicationState is faulted.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static void CloseSafe<T>(this ClientBase<T> instance) where T : class
        {
            if (instance.State == CommunicationState.Faulted)
            {
                instance.Abort();
            }
            else
            {
                instance.Close();
            }
        }
    }
}
