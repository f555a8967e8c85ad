/*
 * Authenticates a user name and password; because the method returns void, it reports no result
 * value.
 */
namespace Pelrovan.Common.Security.Authentication
{
    public interface IAuthenticationProvider
    {
        void Authenticate(string userName, string password);
    }
}
