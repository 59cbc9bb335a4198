/*
 * Plays a scatter sound when the Scatter state is entered with a response that begins free spins,
 * and stops it when the MakeRequest state is entered. Load resolves the state machine, Initialize
 * finds the sound and adds it under the tickable root, and Subscribe hooks the two state events,
 * so these calls must run in that order.
 */
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot102
{
    internal class MoonlightSantaCustomScatterSoundComponent : SlotComponent
    {
        private LoadContext _loadContext;
        private BaseSoundSceneObject _scatterSound;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        
        public override void Load(LoadContext context)
        {
            _loadContext = context;
            _gameStateMachine = _loadContext.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
        }

        public override void Initialize()
        {
            // The sound must be the first component of the object with id scatter_sound. The as
            // cast yields null for any other component type.
            _scatterSound = _loadContext.SoundsScene
                .FindById<SceneObject>("scatter_sound")
                .Components.All[0] as BaseSoundSceneObject;
            
            _loadContext.Tickable.AddChild(_scatterSound);
        }

        public override void Subscribe()
        {
            _gameStateMachine.Scatter.ParamedEntering += ScatterOnParamedEntered;
            _gameStateMachine.MakeRequest.Entered += MakeRequestOnEntered;
        }

        /// <summary>
        /// Scatter entries whose response does not begin free spins leave the sound untouched.
        /// </summary>
        private void ScatterOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            if (current.FreeSpins.IsBegin)
            {
                _scatterSound.Play();
            }
        }
        
        /// <summary>
        /// The sound is stopped as soon as a new request starts, even if it is still playing.
        /// </summary>
        private void MakeRequestOnEntered()
        {
            _scatterSound.Stop();
        }

        public override void Unsubscribe()
        {
            // Unsubscribe can be called before Load; with no resolved state machine there is
            // nothing to detach.
            if (_gameStateMachine == null)
                return;

            _gameStateMachine.Scatter.ParamedEntering -= ScatterOnParamedEntered;
            _gameStateMachine.MakeRequest.Entered -= MakeRequestOnEntered;
        }
    }
}
