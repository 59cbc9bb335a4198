/*
 * The kinds of credential a login can use: anonymous, guest or Facebook.
 */
namespace Slots.Common.Authentication.Model
{
    public enum CredentialType
    {
        Anonymous,
        Guest,
        Facebook
    }
}
