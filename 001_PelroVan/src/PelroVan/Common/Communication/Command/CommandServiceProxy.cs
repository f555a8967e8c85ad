using Pelrovan.Common.Diagnostics;
using System;
using System.Net.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Pelrovan.Common.Communication.Command
{

    /// <summary>
    /// This class was auto-generated for the Command Service Service.  It represents
    /// the contract for the service and implements the Channel interface for the Command Service Service.
    /// You can use the property Channel to access the configured channel for this service.
    /// </summary>
    /// <remarks>
    /// This class was auto-generated and should not be overwritten by end user code.
    /// </remarks>
    public class CommandServiceProxy : ClientBase<ICommandService>, ICommandService
    {
        /// <summary>
        /// Initializes a new instance of the CommandServiceProxy class
        /// </summary>
        public CommandServiceProxy()
        {
        }

        /// <summary>
        /// Initializes a new instance of the CommandServiceProxy class
        /// </summary>
        /// <param name="endpointConfigurationName">Configuration name</param>
        public CommandServiceProxy(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CommandServiceProxy class
        /// </summary>
        /// <param name="endpointConfigurationName">Configuration name</param>
        /// <param name="remoteAddress">Remote service</param>
        public CommandServiceProxy(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CommandServiceProxy class
        /// </summary>
        /// <param name="endpointConfigurationName">Configuration name</param>
        /// <param name="remoteAddress">Remote service</param>
        public CommandServiceProxy(string endpointConfigurationName, EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CommandServiceProxy class
        /// </summary>
        /// <param name="binding">Service binding</param>
        /// <param name="remoteAddress">Remote service</param>
        public CommandServiceProxy(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// The command contract to service instance to perform some operation defined by the command definition.
        /// </summary>
        /// <param name="commandDefinition">X-Definition containing the command to execute.</param>
        /// <returns>
        /// X-definition result after the execution of the query, or an empty
        /// string if there is no output.
        /// </returns>
        public string Execute(string commandDefinition)
        {
            return this.Channel.Execute(commandDefinition);
        }
        /// <summary>
        /// Begins an asynchronous Execute operation
        /// </summary>
        /// <param name="commandDefinition">X-Definition containing the command to execute.</param>
        /// <param name="callback">
        /// Callback to invoke when the Execute operation
        /// finishes
        /// </param>
        /// <param name="asyncState">User state</param>
        /// <returns>An IAsyncResult for the Execute operation</returns>
        public IAsyncResult BeginExecute(string commandDefinition, AsyncCallback callback, object asyncState)
        {
            return this.Channel.BeginExecute(commandDefinition, callback, asyncState);
        }

        /// <summary>
        /// Completes an asynchronous call to Execute.
        /// </summary>
        /// <param name="result">
        /// The result of the BeginExecute
        /// operation
        /// </param>
        /// <returns>
        /// Value from BeginExecute
        /// </returns>
        public string EndExecute(IAsyncResult result) 
        {
            return this.Channel.EndExecute(result);
        }
        
        /// <summary>
        /// Gets a list of physical command processes that are running on the server
        /// </summary>
        /// <returns>
        /// A list of system processes that are currently executing commands
        /// </returns>
        public ProcessData[] GetCommandProcesses()
        {
            return this.Channel.GetCommandProcesses();
        }

        /// <summary>
        /// Kills the specified process id.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns></returns>
        public bool KillCommandProcess(int processId)
        {
            return this.Channel.KillCommandProcess(processId);
        }

        /// <summary>
        /// Begins the kill command process.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">The async state.</param>
        /// <returns></returns>
        public IAsyncResult BeginKillCommandProcess(int processId, AsyncCallback callback, object asyncState)
        {
            return this.Channel.BeginKillCommandProcess(processId, callback, asyncState);
        }

        /// <summary>
        /// Ends the kill command process.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        public bool EndKillCommandProcess(IAsyncResult result)
        {
            return this.Channel.EndKillCommandProcess(result);
        }

        /// <summary>
        /// Begins the get command processes.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">The async state.</param>
        /// <returns></returns>
        public IAsyncResult BeginGetCommandProcesses(AsyncCallback callback, object asyncState)
        {
            return this.Channel.BeginGetCommandProcesses(callback, asyncState);
        }

        /// <summary>
        /// Ends the get command processes.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        public ProcessData[] EndGetCommandProcesses(IAsyncResult result)
        {
            return this.Channel.EndGetCommandProcesses(result);
        }
    }
}
