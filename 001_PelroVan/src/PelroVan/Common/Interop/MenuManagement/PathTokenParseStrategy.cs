/*
 * Two choices for a missing path token: raise an exception, or create the missing entry and carry
 * on.
 */
namespace Pelrovan.Common.Interop.MenuManagement
{
    /// <summary>
    /// Specifies how to handle when a path token expansion isn't found.
    /// </summary>
    public enum PathTokenParseStrategy
    {
        ThrowOnNotFound,
        CreateOnNotFound,
        AssumeExist = ThrowOnNotFound
    };
}
