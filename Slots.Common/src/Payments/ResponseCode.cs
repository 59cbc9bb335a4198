/*
 * Named outcomes of a store request.
 */
namespace Slots.Common.Payments
{
    public enum ResponseCode
    {
        Ok,
        ItemAlreadyOwned,
        UserCancelled,
        ItemNotOwned
    }
}
