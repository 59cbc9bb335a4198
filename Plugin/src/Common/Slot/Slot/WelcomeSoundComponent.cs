/*
 * Plays the scene's welcome sound when the slot starts, but only if the game response reports the
 * bonus game completed. The restored spin state must also be none of free spins, start of free
 * spins, gifts or re-spins. The component adds nothing to the machine environment.
 */
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot
{
    internal class WelcomeSoundComponent : EnvironmentComponent
    {
        private BaseSoundSceneObject _welcomeSound;
        private ResponseWrapper _responseWrapper;

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
        }

        public override void Load(LoadContext context)
        {
            // The first component of the scene object with id "welcom_sound" must be a
            // BaseSoundSceneObject, or the cast throws.
            _welcomeSound = (BaseSoundSceneObject)context.Scene.FindById<SceneObject>("welcom_sound").Components.All[0];
            _responseWrapper = context.ResponseWrapper;
        }

        public override void OnSlotStarted()
        {
            if (_responseWrapper.CurrentSpinsState != SpinsState.FreeSpins
            && _responseWrapper.CurrentSpinsState != SpinsState.StartFreeSpins
            && _responseWrapper.CurrentSpinsState != SpinsState.Gifts
            && _responseWrapper.CurrentSpinsState != SpinsState.ReSpins
            && _responseWrapper.GameResponse.bonusGameCompleted)
            {
                _welcomeSound.Play();
            }
        }
    }
}
