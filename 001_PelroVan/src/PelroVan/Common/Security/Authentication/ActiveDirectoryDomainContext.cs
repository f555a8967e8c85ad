/*
 * Selects whether domain operations use the user's context or the computer's.
 */
namespace Pelrovan.Common.Security.Authentication
{
    public enum ActiveDirectoryDomainContext
    {
        User,
        Computer
    }
}
