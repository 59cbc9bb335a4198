/*
 * Login outcome for an out-of-date client. UpdateIsRequired separates a forced update from an
 * optional one.
 */
namespace Slots.Common.Authentication.Model
{
    public class ClientOutOfDateResult : LoginFlowResult
    {
        public bool UpdateIsRequired { get; set; }
    }
}
