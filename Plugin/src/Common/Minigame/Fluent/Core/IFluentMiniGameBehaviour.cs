/*
 * Contract for code that sets up a minigame's behaviour on a supplied fluent engine.
 */
using Plugin.Common.Minigame.Fluent.Core.Engine;

namespace Plugin.Common.Minigame.Fluent.Core
{
    public interface IFluentMiniGameBehaviour
    {
        void DefineBehaviour(IFluentEngine engine);
    }
}
