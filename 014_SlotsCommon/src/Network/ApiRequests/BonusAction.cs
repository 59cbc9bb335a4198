namespace Slots.Common.Network.ApiRequests
{
    public enum BonusAction
    {
        None,
        NORMAL,
        ROUND,
        REPLAY_START,
        PICK_OBJECT,
        SELECT_INDEX
    }
}
