/*
 * Contract of the command service reached through CommandServiceProxy: runs a command definition,
 * lists and kills the processes running commands; each operation also in the Begin/End form.
 */
using System;
using System.ServiceModel;
using Pelrovan.Common.Diagnostics;

namespace Pelrovan.Common.Communication.Command
{
    [ServiceContract]
    public interface ICommandService
    {
        [OperationContract]
        string Execute(string commandDefinition);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginExecute(string commandDefinition, AsyncCallback callback, object asyncState);

        string EndExecute(IAsyncResult result);

        [OperationContract]
        ProcessData[] GetCommandProcesses();

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetCommandProcesses(AsyncCallback callback, object asyncState);

        ProcessData[] EndGetCommandProcesses(IAsyncResult result);

        [OperationContract]
        bool KillCommandProcess(int processId);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginKillCommandProcess(int processId, AsyncCallback callback, object asyncState);

        bool EndKillCommandProcess(IAsyncResult result);
    }
}
