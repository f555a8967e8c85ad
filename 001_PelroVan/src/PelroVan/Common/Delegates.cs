/*
 * Delegate types shared by the library: ExceptionContextInvocation runs them, licence managers raise them.
 */
namespace Pelrovan.Common
{
    public delegate T ReturnTypeDelegate<T>();

    public delegate void VoidMethodInvoker();

    public delegate void GenericEventHandler<T>(T data);
}
