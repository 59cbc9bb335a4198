using System.Collections.Generic;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.SlotBehavior;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ReelsEngine.BaseGame
{
    /// <summary>
    /// What a machine's parts share: the reel engine and its models, renderers, activators, the
    /// action plan builder and the game logic or state machine, filled in as the machine loads.
    /// </summary>
    public class GameEnvironment
    {
        public GameEnvironment(Game game, ResponseConverter responseConverter)
        {
            Game = game;
            ResponseConverter = responseConverter;
        }

        public Game Game { get; private set; }

        public ResponseConverter ResponseConverter { get; private set; }

        public ReelEngine ReelEngine { get; set; }

        public IReelsConfig ReelConfig { get; set; }

        public IIconModel IconModel { get; set; }

        public IIconEnumerator IconEnumerator { get; set; }

        public ILineModel LineModel { get; set; }

        public IReelsIconsObject IconRenderObject { get; set; }

        public IReelsIconsObject AnimIconRenderObject { get; set; }

        public IReelsLinesObject LineRenderObject { get; set; }

        public IReelSoundModel RegularSpinSoundModel { get; set; }

        public IReelSoundModel FreeSpinSoundModel { get; set; }

        public FastString AnimationName { get; set; }

        public IList<IReelAnimationActivator> AnticipatorActivator { get; set; }

        public IReelAnimationActivator WildActivator { get; set; }

        public IReelAnimationActivator FeatureActivator { get; set; }

        public SlotBehaviorDescriptionProvider BehaviorDescriptionProvider { get; set; }

        public AbstractActionPlanBuilder AbstractActionPlanBuilder { get; set; }

        public BaseGameLogic GameLogic { get; set; }

        /// <summary>
        /// The machine's GameStateMachine, for machines that run on one instead of GameLogic.
        /// </summary>
        public object AbstractGameStateMachine { get; set; }

        public T GetGameStateMachine<T>() where T : class
        {
            return AbstractGameStateMachine as T;
        }

        public T GetActionPlanBuilder<T>() where T : AbstractActionPlanBuilder
        {
            return AbstractActionPlanBuilder as T;
        }
    }
}
