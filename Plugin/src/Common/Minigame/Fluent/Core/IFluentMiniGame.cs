namespace Plugin.Common.Minigame.Fluent.Core
{
    /// <summary>
    /// A scripted mini-game: its names (scenes, objects, choices, states, sounds) and its behaviour.
    /// </summary>
    public interface IFluentMiniGame : IFluentMiniGameDefinition, IFluentMiniGameBehaviour
    {
    }
}
