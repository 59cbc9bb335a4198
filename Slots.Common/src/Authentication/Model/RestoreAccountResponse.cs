/*
 * Reply to UserService.RestoreAccount, giving the id of the restored user.
 */
namespace Slots.Common.Authentication.Model
{
    public class RestoreAccountResponse
    {
        public long restoredUserId { get; set; }
    }
}
