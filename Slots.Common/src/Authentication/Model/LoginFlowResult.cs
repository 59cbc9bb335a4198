/*
 * Base for every login outcome. It holds the server's LoginResponse and a coin count.
 */
namespace Slots.Common.Authentication.Model
{
    public abstract class LoginFlowResult
    {
        public LoginResponse Response { get; set; }
        public long Coins { get; set; }
    }
}
