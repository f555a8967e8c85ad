/*
 * Chooses whether a directory object name must match fully or only as a prefix.
 */
namespace Pelrovan.Common.DirectoryServices
{
    public enum ObjectNameComparisonType
    {
        StartsWith,
        Exact
    }
}
