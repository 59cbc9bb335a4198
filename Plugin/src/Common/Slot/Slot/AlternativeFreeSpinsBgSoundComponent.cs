/*
 * Plays and stops free-spin background sounds, which are scene objects in the sounds scene driven
 * by posted state names. A constructor fixes the play and stop state names and the sound object
 * names. Load takes the sounds scene and casts the game scene to the slot. Initialize then
 * resolves each name by breadth-first search, so _freeSpinSounds lines up index for index with the
 * names. Free-spin starts, gift spins, recoveries, autospin start and general free-spin starts all
 * go through StartFreeSpinsSound. End messages, autospin end and entering EndOfFreeSpins stop
 * every sound. Subscribe and Unsubscribe add and remove the same state-machine and slot-state
 * handlers.
 */
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Events;
using static Plugin.Common.Slot.Events.FooterEvents;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.EventArgs.GiftSpins;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Scene;

namespace Plugin.Common.Slot.Slot
{
    /// <summary>
    /// Play sound for old slots (slot57)
    /// </summary>
    class AlternativeFreeSpinsBgSoundComponent : ListenerSlotComponent,
        IListener<AutoSpinEvents.End>,
        IListener<AutoSpinEvents.Start>,
        IListener<ReelsEngine.EventArgs.FreeSpins.Recovery>,
        IListener<End>,
        IListener<GiftFreeSpins>,
        IListener<StartGiftAfterOrdinary>,
        IListener<ReelsEngine.EventArgs.GiftSpins.Recovery>
    {
        private SceneObject _soundsScene;
        private GraphicsSlotGame<BaseReelsGame> _currentSlot;
        private readonly string _stopSoundState;
        private readonly string _playSoundState;
        protected SceneObject[] _freeSpinSounds;
        private readonly string[] _freeSpinSoundNames;
        /// <summary>
        /// Set by the autospin start and end messages. The EndOfFreeSpins exit handler reads the
        /// slot listener's own autospin flag instead.
        /// </summary>
        protected bool IsAutoSpins = false;

        public AlternativeFreeSpinsBgSoundComponent(string playSoundState, string stopSoundState, params string[] freeSpinSoundNames)
        {
            _playSoundState = playSoundState;
            _stopSoundState = stopSoundState;
            _freeSpinSoundNames = freeSpinSoundNames;            
        }

        /// <summary>
        /// Defaults to the play state "sound", the stop state "stop_sound" and a single sound
        /// object, "free_spins_bg".
        /// </summary>
        public AlternativeFreeSpinsBgSoundComponent()
        {
            _playSoundState = "sound";
            _stopSoundState = "stop_sound";
            _freeSpinSoundNames = new[]
            {
                "free_spins_bg"
            };
        }

        public override void Load(LoadContext context)
        {
            _soundsScene = context.SoundsScene;      
            _currentSlot = context.GameScene as GraphicsSlotGame<BaseReelsGame>;
        }

        public override void Initialize()
        {                        
            _freeSpinSounds = new SceneObject[_freeSpinSoundNames.Length];

            for (int i = 0; i < _freeSpinSoundNames.Length; i++)
            {
                _freeSpinSounds[i] = _soundsScene.BFSearch<SceneObject>(_freeSpinSoundNames[i]);
            }
        }

        /// <summary>
        /// After free spins end, the background sound resumes only while the slot's state listener
        /// reports autospins, and it resumes with the first sound.
        /// </summary>
        private void EndOfFreeSpinsOnExited()
        {
            if (_currentSlot.SlotStateListener.IsAutoSpins)
            {
                PlayFreeSpinsBgSound(0);
            }
        }

        public void PlayFreeSpinsBgSound(int soundIndex = 0)
        {
            PlaySoundByState(_playSoundState, soundIndex);
        }

        /// <summary>
        /// soundIndex counts from 1. Zero or any out-of-range value falls back to element 0, so at
        /// least one sound name must be configured.
        /// </summary>
        protected void PlaySoundByState(string soundState, int soundIndex)
        {
            // For example, with two sounds, 2 becomes 1 and selects the second sound. 0 becomes -1
            // and 3 becomes 2, and both select the first.
            soundIndex--; // get real index

            if (soundIndex < 0 || soundIndex >= _freeSpinSounds.Length)
            {
                _freeSpinSounds[0].PostStateMachineEvent(soundState);
            }
            else
            {
                _freeSpinSounds[soundIndex].PostStateMachineEvent(soundState);
            }
        }

        /// <summary>
        /// Posts the stop state to every configured sound, including ones that never started.
        /// </summary>
        protected void StopFreeSpinsBgSound()
        {
            foreach (var freeSpinSound in _freeSpinSounds)
            {
                freeSpinSound.PostStateMachineEvent(_stopSoundState);
            }
        }            

        public override void Subscribe()
        {
            base.Subscribe();
            // Entering EndOfFreeSpins silences everything, and exiting may restart the sound for
            // autospins.
            GameStateMachine.EndOfFreeSpins.Entered += StopFreeSpinsBgSound; 
            GameStateMachine.EndOfFreeSpins.Exited += EndOfFreeSpinsOnExited;

            MachineEnvironment.SlotState.StartGeneralFreeSpins += OnStartFreeSpins;                   
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            GameStateMachine.EndOfFreeSpins.Entered -= StopFreeSpinsBgSound;
            GameStateMachine.EndOfFreeSpins.Exited -= EndOfFreeSpinsOnExited;

            MachineEnvironment.SlotState.StartGeneralFreeSpins -= OnStartFreeSpins;
        }

        /// <summary>
        /// A general free-spin start from the slot state restarts the background using the
        /// response's mode id.
        /// </summary>
        private void OnStartFreeSpins(SpinResponse spinResponse)
        {            
            StartFreeSpinsSound(spinResponse.freeSpinModeId);
        }

        /// <summary>
        /// Ending autospins clears the flag and silences every background sound.
        /// </summary>
        public void Handle(AutoSpinEvents.End message)
        {            
            IsAutoSpins = false;
            StopFreeSpinsBgSound();
        }

        /// <summary>
        /// Starting autospins sets the flag and restarts the background sound.
        /// </summary>
        public void Handle(AutoSpinEvents.Start message)
        {            
            IsAutoSpins = true;
            StartFreeSpinsSound();
        }

        public void Handle(ReelsEngine.EventArgs.FreeSpins.Recovery message)
        {
            StartFreeSpinsSound(message.FreeSpinModeId);
        }

        public void Handle(End message)
        {            
            StopFreeSpinsBgSound();
        }

        public void Handle(GiftFreeSpins message)
        {            
            StartFreeSpinsSound(message.FreeSpinModeId);
        }

        public void Handle(StartGiftAfterOrdinary message)
        {            
            StartFreeSpinsSound();
        }

        public void Handle(ReelsEngine.EventArgs.GiftSpins.Recovery message)
        {            
            StartFreeSpinsSound();
        }

        /// <summary>
        /// Stops every sound first, so only one background plays. It then plays with index 0, which
        /// PlaySoundByState maps to the first sound, whatever modeId is passed.
        /// </summary>
        public void StartFreeSpinsSound(int modeId = 0)
        {                        
            StopFreeSpinsBgSound();
            PlayFreeSpinsBgSound();
        }
    }
}
