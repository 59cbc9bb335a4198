namespace ReelsEngine.BaseGame.Config
{
    /// <summary>
    /// The configuration of one reels game.
    /// </summary>
    public interface IGameConfig
    {
        IStaticConfig StaticConfig { get; }

        IAnticipationConfig AnticipationConfig { get; }

        ISpinConfig RegularSpinConfig { get; }

        ISpinConfig FreeSpinConfig { get; }

        ISpinConfig GiftSpinConfig { get; }
    }
}
