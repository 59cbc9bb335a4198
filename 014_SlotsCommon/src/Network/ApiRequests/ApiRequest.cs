namespace Slots.Common.Network.ApiRequests
{
    public static class ApiRequest
    {
        public enum Cheat
        {
            None,
            NONE,
            NoCheat,
            No,
            Niet,
            Empty,
            CUSTOM,
            SLOT,
            SLOT1,
            SLOT2,
            SLOT3,
            SLOT4,
            SLOT5,
            DOS_REVERSE,
            DOS_ALWAYS,
            round1_loss,
            DOS,
            round,
            BonusGame,
            GiftBonusGame,
            FreeSpins,
            Feature,
            Jackpot,
            NormalWin,
            JacksonAllWildCards,
            JacksonWildNowhereToBeFound
        }
    }
}
