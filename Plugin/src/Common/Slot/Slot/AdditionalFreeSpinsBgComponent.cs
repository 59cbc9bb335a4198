/*
 * Switches the scene object named "bg" between two states, depending on whether the current spin
 * response carries free spins that are not gift spins. Load stores the game and scene, and it must
 * run before Initialize, which resolves the state machine and "bg" and then subscribes two
 * handlers. Entering MakeRequest picks the state from the response. Entering EndOfFreeSpins always
 * posts the ordinary background. Unsubscribe removes the same two handlers.
 */
using BrivaRix.Common.Utils;
using Plugin.Common.Slot.Components;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Scene;

namespace Plugin.Common.Slot.Slot
{
    internal class AdditionalFreeSpinsBgComponent : SlotComponent
    {
        private BaseReelsGame _reelsGame;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        protected SceneObject _scene;

        private SceneObject _bg;

        /// <summary>
        /// State names posted to the "bg" object's state machine.
        /// </summary>
        protected const string ORDINARY_SPINS_BG = "bg_0";
        protected const string FREE_SPINS_BG = "bg_1";

        public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
            _scene = context.Scene;
        }

        public override void Initialize()
        {
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();

            _bg = _scene.BFSearch<SceneObject>("bg");         

            _gameStateMachine.MakeRequest.ParamedEntering += MakeRequestOnParamedEntering;
            _gameStateMachine.EndOfFreeSpins.Entered += HideFreeSpinsBg;
        }

        /// <summary>
        /// A null current response leaves the background as it is. For example, a count of 5 with
        /// giftFreeSpins 0 shows bg_1, and a count of 5 with giftFreeSpins 5 shows bg_0.
        /// </summary>
        private void MakeRequestOnParamedEntering(SpinResponse current, SpinResponse previous)
        {
            if (current != null)
            {
                if (current.FreeSpins.Count > 0 && current.FreeSpins.Count != current.giftFreeSpins)
                {
                    ShowFreeSpinsBg();
                }
                else
                {
                    HideFreeSpinsBg();
                }
            }
        }

        /// <summary>
        /// Virtual, so a subclass can change how the free-spin background is shown or hidden.
        /// </summary>
        protected virtual void ShowFreeSpinsBg()
        {
            _bg.PostStateMachineEvent(FREE_SPINS_BG);
        }

        protected virtual void HideFreeSpinsBg()
        {
            _bg.PostStateMachineEvent(ORDINARY_SPINS_BG);
        }

        public override void Unsubscribe()
        {
            // _gameStateMachine is assigned only in Initialize, so this check lets Unsubscribe run
            // even when Initialize never did.
            if (_gameStateMachine != null)
            {
                _gameStateMachine.MakeRequest.ParamedEntering -= MakeRequestOnParamedEntering;
                _gameStateMachine.EndOfFreeSpins.Entered -= HideFreeSpinsBg;
            }
        }
    }
}
