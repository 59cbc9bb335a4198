/*
 * Turns a SlotBehaviorDescription into a new SpinBehavior that shares the factory's environment
 * and config. Only Kind is passed on, so descriptions with the same Kind give behaviors that act
 * alike.
 */
using ReelsEngine.BaseGame.Config;

namespace ReelsEngine.BaseGame.SlotBehavior
{
    public class SlotBehaviorFactory
    {
        private readonly GameEnvironment _environment;
        private readonly IGameConfig _config;

        public SlotBehaviorFactory(GameEnvironment environment, IGameConfig config)
        {
            _environment = environment;
            _config = config;
        }

        public SpinBehavior CreateBehavior(SlotBehaviorDescription description)
        {
            return new SpinBehavior(_environment, _config, description.Kind);
        }
    }
}
