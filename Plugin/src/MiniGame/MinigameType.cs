namespace Plugin.MiniGame
{
    /// <summary>
    /// Game ids the server gives mini-games; every bonus game is game 1 (its sub-game id tells
    /// them apart).
    /// </summary>
    public static class MinigameType
    {
        public const int BonusGame = 1;
    }
}
