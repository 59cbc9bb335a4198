namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    /// <summary>
    /// Sub-game ids of bonus games that need their own handling: the oriental (Kabuki) pick game.
    /// </summary>
    public enum MiniGameRoundType
    {
        Oriental = 22
    }
}
