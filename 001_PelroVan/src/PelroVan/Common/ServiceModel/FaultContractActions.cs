/*
 * Shared SOAP action string for operation fault contracts, so that services and clients agree on
 * the same value.
 */
using System.ServiceModel;

namespace Pelrovan.Common.ServiceModel
{
    public static class FaultContractActions
    {
        public const string OperationFaultAction = "http://schemas.vendor.example/contracts/faults/opfault";
    }
}
