using Pelrovan.Common.Diagnostics;
using System;

namespace Pelrovan.Common.Communication.Command
{
    /// <summary>
    /// This class is used to store information about command endpoints
    /// </summary>
    [Serializable]
    public class CommandEndpointData : ApplicationInstanceInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandEndpointData"/> class.
        /// </summary>
        public CommandEndpointData()
        {

        }

        /// <summary>
        /// Gets or sets the command service URI.
        /// </summary>
        /// <value>
        /// The command service URI.
        /// </value>
        public string CommandServiceUri { get; set; }
    }
}
