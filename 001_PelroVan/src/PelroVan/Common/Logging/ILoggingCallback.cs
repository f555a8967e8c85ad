/*
 * Generic WCF callback that pushes logged branches and entries to a client; both calls are
 * one-way, so the service does not wait for the client.
 */
using System.ServiceModel;
using Pelrovan.Common.Data;

namespace Pelrovan.Common.Logging
{
    public interface ILoggingCallback<
          TBranch
        , TLogEntry> where TBranch : LogObjectBase where TLogEntry : LogObjectBase
    {
        [OperationContract(IsOneWay = true)]
        void BranchLogged(TBranch branch);

        [OperationContract(IsOneWay = true)]
        void EntryLogged(TLogEntry entry);

    }
}
