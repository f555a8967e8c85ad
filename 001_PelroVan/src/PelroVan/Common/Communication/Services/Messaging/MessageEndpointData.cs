/*
 * Extends ApplicationInstanceInfo with the URI of a messaging service; the Serializable attribute
 * lets it be serialized together with its inherited members.
 */
using System;

namespace Pelrovan.Common.Communication.Services.Messaging
{
    /// <summary>
    /// Represents metadata describing the uri connection information
    /// about the client creating this instance
    /// </summary>
    [Serializable]
    public class MessageEndpointData : Diagnostics.ApplicationInstanceInfo
    {
        /// <summary>
        /// Gets or sets the messaging service uri
        /// </summary>
        /// <value>The messaging service uri.</value>
        public string MessagingServiceUri
        {
            get;
            set;
        }
    }
}
