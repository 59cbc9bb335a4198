/*
 * Social network events. SocialNetworkEvent posts the member's name as social_event, so the names
 * are the posted values.
 */
namespace Slots.Common.Analytics
{
    public enum SocialNetEvents
    {
        FacebookFriendsUpsellPopupShown,
        FacebookFriendsUpsellPopupJoin,
        UpsellShown,
        Upsell,
        InviteFriendsShown,
        FriendsInvited,
        PermissionsPopup,
        PermissionsGranted
    }
}
