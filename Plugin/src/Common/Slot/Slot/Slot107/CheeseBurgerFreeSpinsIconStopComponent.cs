/*
 * Plays a per-reel anticipation sound as free-spins icons land on engine 1, and can hold the game
 * flow until the sound for the last needed icon has finished. ReelStopped events feed
 * MultiReelEnginesOnReelStopped, which counts hits in _successAttemps. When the count reaches the
 * configured minimum, it hooks the sound's finish event and sets _waitAnticipationSoundFinished.
 * Run resets the count and, if a wait is pending, keeps the awaiter with an extra reference;
 * OnLastReelAnticipationSoundFinished or Unload releases it.
 */
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.MultiEngine;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot107
{
    internal class CheeseBurgerFreeSpinsIconStopComponent : SlotComponent, IRunnerComponent
    {
        private MultiEngineMachineEnvironment _multiEnviroment;

        private const int FREE_SPINS_ENGINE_INDEX = 1;
        private const int FREE_SPINS_ICON_INDEX = 1;
        private const string SOUND_PATTERN = "anticipationSound_{0}_{1}";

        /// <summary>
        /// One sound per column of engine 1, looked up by a name built from the engine index and
        /// the column; with 3 columns these are columns 0 to 2.
        /// </summary>
        private BaseSoundSceneObject[] _sounds;

        /// <summary>
        /// Reset to zero in Run and incremented on every free-spins icon that lands on engine 1.
        /// </summary>
        private int _successAttemps;
        private int _minIconsForWin;

        private bool _waitAnticipationSoundFinished;

        private Awaiter<bool> _lastReelAnticipationSoundAwaiter;

        public override void Initialize()
        {
            _multiEnviroment = (MultiEngineMachineEnvironment)MachineEnvironment;
            _multiEnviroment.MultiReelEngines.ReelStopped += MultiReelEnginesOnReelStopped;

            var freeSpinReelsCount = _multiEnviroment.MultiSlotParams.Params[FREE_SPINS_ENGINE_INDEX].SlotColumns;
            _sounds = new BaseSoundSceneObject[freeSpinReelsCount];
            for(int i = 0; i < freeSpinReelsCount; i++)
            {
                _sounds[i] = MachineEnvironment.SoundsScene.BFSearch<BaseSoundSceneObject>(string.Format(SOUND_PATTERN, FREE_SPINS_ENGINE_INDEX, i));
            }

            // Only the first entry of the anticipation MinIconsForWin list is used.
            _minIconsForWin = MachineEnvironment.GameConfig.AnticipationConfig.MinIconsForWin[0];
        }

        public override void Unsubscribe()
        {
            // Initialize sets the environment, so this guard skips unhooking when Initialize never
            // ran.
            if (_multiEnviroment == null)
            {
                return;
            }

            _multiEnviroment.MultiReelEngines.ReelStopped -= MultiReelEnginesOnReelStopped;
            _sounds[_multiEnviroment.ReelConfig.ReelCount - 1].Player.PlayingFinished -= OnLastReelAnticipationSoundFinished;
        }

        private void MultiReelEnginesOnReelStopped(EngineInfo engineInfo, int reelIndex)
        {
            if (engineInfo.Index == FREE_SPINS_ENGINE_INDEX && GameStateMachine.Stop.CurrentResponse.ViewReels[reelIndex][FREE_SPINS_ENGINE_INDEX] == FREE_SPINS_ICON_INDEX)
            {
                // The post-increment means the comparison uses the count before this hit, so a
                // sound plays only when reelIndex equals the number of earlier hits. With a
                // minimum of 2, hits on reel 0 and then reel 1 give counts 1 and 2, and the second
                // hit arms the wait.
                if (reelIndex == _successAttemps++)
                {
                    if (_successAttemps == _minIconsForWin)
                    {
                        _sounds[reelIndex].Player.PlayingFinished += OnLastReelAnticipationSoundFinished;
                        _waitAnticipationSoundFinished = true;
                    }

                    _sounds[reelIndex].Play();
                }
            }
        }

        private void OnLastReelAnticipationSoundFinished()
        {
            _waitAnticipationSoundFinished = false;

            _sounds[_multiEnviroment.ReelConfig.ReelCount - 1].Player.PlayingFinished -= OnLastReelAnticipationSoundFinished;

            // If the sound finishes before Run has stored an awaiter, only the flag is cleared,
            // and a later Run does not wait.
            if(_lastReelAnticipationSoundAwaiter == null)
            {
                return;
            }

            _lastReelAnticipationSoundAwaiter.Release();
            _lastReelAnticipationSoundAwaiter = null;
        }

        public void Run(Awaiter<bool> awaiter)
        {
            // The hit count is reset for the next spin even when there is nothing to wait for.
            _successAttemps = 0;

            if (!_waitAnticipationSoundFinished)
            {
                return;
            }

            // AddRef keeps the awaiter pending until the matching Release in
            // OnLastReelAnticipationSoundFinished or Unload.
            _lastReelAnticipationSoundAwaiter = awaiter;
            _lastReelAnticipationSoundAwaiter.AddRef();
        }

        public override void Unload(LoadContext context)
        {
            // Balances the AddRef from Run when the finish event never came before unloading.
            if (_lastReelAnticipationSoundAwaiter != null)
            {
                _lastReelAnticipationSoundAwaiter.Release();
                _lastReelAnticipationSoundAwaiter = null;
            }

            base.Unload(context);
        }
    }
}
