/*
 * Plays a looping free-spin sound from the "reels_free_spin" container in the sounds scene while
 * free spins or auto spins run. Initialize finds the container and its first sound object and
 * subscribes to the slot state's start and stop events, which Unsubscribe detaches again.
 * StartSound, StopSound and LowSound are virtual, so subclasses can drive the container
 * differently.
 */
using System.Linq;
using BrivaRix.Common.Utils;
using Evtero.Scene;
using Plugin.Common.Slot.Common.Infra;
using static Plugin.Common.Slot.Events.ReelsEvents;
using Plugin.Common.Slot.Slot;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace Plugin.Common.Slot.FreeSpinSoundComponents
{
    class FreeSpinSoundComponent: Components.SlotComponent
    {
        private SlotStateProvider _slotState;
        protected SceneObject _soundContainer;
        private BaseSoundSceneObject _sound;

        public override void Initialize()
        {
            _soundContainer = MachineEnvironment.SoundsScene.BFSearch<SceneObject>("reels_free_spin");
            // First throws if the container holds no BaseSoundSceneObject. Loop keeps the sound
            // playing until StopSound is called.
            _sound = _soundContainer.FindByType<BaseSoundSceneObject>().First();
            _sound.Loop = true;
            _slotState = MachineEnvironment.SlotState;
            // Handlers are attached here rather than in Subscribe. The null check in Unsubscribe
            // covers the case where Initialize never ran.
            _slotState.StartFreeSpins += OnStartFreeSpins;
            _slotState.StartAutospins += OnStartAutospins;
            _slotState.StopAutospins += OnStopAutospins;
            _slotState.StopFreeSpins += OnStopFreeSpins;
        }

        public override void Unsubscribe()
        {
            if (_slotState != null)
            {
                _slotState.StartFreeSpins -= OnStartFreeSpins;
                _slotState.StartAutospins -= OnStartAutospins;
                _slotState.StopAutospins -= OnStopAutospins;
                _slotState.StopFreeSpins -= OnStopFreeSpins;
            }
        }

        private void OnStartFreeSpins(SpinResponse spinResponse)
        {
            StartSound();
        }

        private void OnStopFreeSpins(SpinResponse spinResponse)
        {
            StopSound();
        }

        private void OnStartAutospins()
        {
            StartSound();
        }

        /// <summary>
        /// Ending auto spin during free spins leaves the sound playing. The free spins' own stop
        /// event ends it.
        /// </summary>
        private void OnStopAutospins()
        {
            if (!_slotState.IsFreespins)
            {
                StopSound();
            }
        }

        protected virtual void StopSound()
        {
            _sound.Stop();
        }

        protected virtual void StartSound()
        {
            _sound.Play();
        }

        protected virtual void LowSound()
        {
            _sound.Stop();
        }
    }
}
