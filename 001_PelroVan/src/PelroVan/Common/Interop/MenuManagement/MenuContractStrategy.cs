/*
 * Display rules for a menu contract: always shown, shown only while active, or hidden.
 */
namespace Pelrovan.Common.Interop.MenuManagement
{
    public enum MenuContractStrategy
    {
        ShowAlways,
        ShowOnActiveOnly,
        Hide
    }
}
