namespace Slots.Common.Plugin.Model
{
    /// <summary>
    /// The action of a bonus_action request; it goes to the server as its number.
    /// </summary>
    public enum BonusAction
    {
        None,
        NORMAL,
        ROUND,
        REPLAY_START,
        PICK_OBJECT,
        SELECT_INDEX,
        Spin,
        NextBonus,
        SelectedValue,
        PickScatter
    }
}
