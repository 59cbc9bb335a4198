/*
 * Starts the burning wild animation as each reel lands. Load keeps the game; Initialize fetches
 * the state machine and reel engine and subscribes to reel stops. Each stop scans that reel's
 * column of the current response for small or big burning wilds and animates those cells.
 * Unsubscribe detaches the handler.
 */
using Plugin.Common.Slot.Components;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot108
{
    internal class Slot108BurningAnimationComponent : SlotComponent
    {
        private BaseReelsGame _reelsGame;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private ReelEngine _reelEngine;

        public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
        }

        public override void Unload(LoadContext context)
        {
            _reelsGame = null; 
            _reelEngine = null;
            base.Unload(context);
        }

        public override void Initialize()
        {
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _reelEngine = _reelsGame.ReelEngine;
            _reelEngine.ReelStoped += ReelEngineOnReelStoped;
        }

        private SpinResponse CurrentResponse
        {
            get { return _gameStateMachine.Stop.CurrentResponse; }
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();

            // Skips the detach when Initialize never ran or Unload has already cleared the engine.
            if (_reelEngine != null)
            {
                _reelEngine.ReelStoped -= ReelEngineOnReelStoped;
            }
        }

        /// <summary>
        /// Reads the column at stoppedReelIndex. For example, a column [5, 13, 12] animates rows 1
        /// and 2, using the force-stopped entity at each row and an empty animation name.
        /// </summary>
        private void ReelEngineOnReelStoped(int stoppedReelIndex)
        {
            var viewReels = CurrentResponse.ViewReels[stoppedReelIndex];

            for (int i = 0; i < viewReels.Count; i++)
            {
                if (viewReels[i] == Slot108Constants.BIG_BURNING_WILD_ID ||
                    viewReels[i] == Slot108Constants.SMALL_BURNING_WILD_ID)
                {
                    var entity = _reelEngine.GetForceStopedEntity(stoppedReelIndex, i);
                    _reelsGame.ReelEngine.StartAnimation(entity, string.Empty);
                }
            }
        }
    }
}
