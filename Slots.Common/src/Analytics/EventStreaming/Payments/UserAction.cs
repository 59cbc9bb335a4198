/*
 * Player actions that the payments writer's PostInAppUserActionEvent takes, one per kind of
 * response to an in-app message.
 */
namespace Slots.Common.Analytics.EventStreaming.Payments
{
    public enum UserAction
    {
        CoinsPaymentSelected,
        OpenAppLink,
        CouponReceived,
        EmailPermissionSelected,
        InAppShow,
        OpenAppBrowser
    }
}
