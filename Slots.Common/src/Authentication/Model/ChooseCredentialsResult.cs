/*
 * Login outcome that asks for a choice of credentials, noting whether the user is returning.
 */
namespace Slots.Common.Authentication.Model
{
    public class ChooseCredentialsResult : LoginFlowResult
    {
        public bool IsReturningUser { get; set; }
    }
}
