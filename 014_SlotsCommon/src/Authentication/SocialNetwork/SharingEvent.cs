namespace Slots.Common.Authentication.SocialNetwork
{
    public enum SharingEvent
    {
        SuperBonus
    }
}
