/*
 * Framework release identifiers ordered oldest first, so later versions compare greater.
 */
namespace Pelrovan.Common.Runtime
{
    public enum DotNetFrameworkVersion
    {
        Fx10,
        Fx11,
        Fx20,
        Fx30,
        Fx35
    }
}
