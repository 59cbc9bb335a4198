/*
 * Sent by member name in buy-action events; Common is the default there.
 */
namespace Slots.Common.Analytics.EventStreaming.Enums
{
    public enum ApplicationState
    {
        Common,
        Active,
        SlotPlay,
        InApp,
        BACKGROUND_GAME
    }
}
