/*
 * Restores the slot's look after a bonus game. It reads the latest spin result, records whether
 * free or gift spins are pending and which free-spin mode applies, then switches the free-spins
 * background and its sound. ResumeSlot runs CheckSlotState before SetSlotState, because
 * SetSlotState reads the three flags that CheckSlotState fills. The background is fetched lazily
 * from the current slot. On first access its first sound child is detached from the background and
 * moved under the slot. ShowFreeSpinsBg moves that sound back under the background before it posts
 * state events.
 */
using System.Linq;

using Evtero;
using Evtero.Events;
using Evtero.Scene;

using Plugin.Common.Slot.Slot;

using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Components
{
    class AdvancedStartBonusComponent : StartBonusComponent
    {
        /// <summary>
        /// Set by CheckSlotState when either regular or gift free spins remain; SetSlotState
        /// branches on it.
        /// </summary>
        private bool _isFreeSpins;
        private int _freeSpinsModeId;
        private bool _isGiftSpins;

        private GraphicsSlotGame<BaseReelsGame> _currentSlot;

        private SceneObject _freeSpinsBg;
        private BaseSoundSceneObject _freeSpinsBgSound;
        private readonly AlternativeFreeSpinsBgSoundComponent _altFreeSpinsBgSoundComponent;

        public AdvancedStartBonusComponent(AlternativeFreeSpinsBgSoundComponent altFreeSpinsBgSoundComponent = null)
        {
            _altFreeSpinsBgSoundComponent = altFreeSpinsBgSoundComponent;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);

            // SetSlotState and the background properties rely on this cast having produced a slot,
            // since they use _currentSlot directly.
            _currentSlot = context.GameScene as GraphicsSlotGame<BaseReelsGame>;
        }

        protected override void ResumeSlot(bool bonusGameCompleted)
        {
            base.ResumeSlot(bonusGameCompleted);
            CheckSlotState();
            SetSlotState();
        }

        protected void CheckSlotState()
        {
            // Prefers the result of the spin just made; when none is held, falls back to the last
            // spin result carried by the game response.
            var spinResult = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;

            _isFreeSpins = spinResult.freeSpins > 0 || spinResult.giftFreeSpins > 0;
            _freeSpinsModeId = spinResult.freeSpinModeId;
            _isGiftSpins = spinResult.nextSpinWillBeGift;
        }

        protected void SetSlotState()
        {
            // Nothing changes unless auto spins are running or free spins are pending.
            if (!_currentSlot.SlotStateListener.IsAutoSpins && !_isFreeSpins)
            {
                return;
            }

            if (!FreeSpinsBg.IsInitialized)
            {
                FreeSpinsBg.Initialize();
            }

            if (_isFreeSpins)
            {
                ShowFreeSpinsBg();
                if (_altFreeSpinsBgSoundComponent != null)
                {
                    _altFreeSpinsBgSoundComponent.StartFreeSpinsSound(_freeSpinsModeId);
                }
            }
            else
            {
                // With auto spins and no free spins, the background's state machine is started and
                // the detached sound is played, but only when a sound child was found.
                if (FreeSpinsBgSound != null)
                {
                    FreeSpinsBg.StateMachine.Start();
                    FreeSpinsBgSound.Play();
                }

                if (_altFreeSpinsBgSoundComponent != null)
                {
                    _altFreeSpinsBgSoundComponent.StartFreeSpinsSound();
                }
            }
        }

        private SceneObject FreeSpinsBg
        {
            get
            {
                if (_freeSpinsBg == null)
                {
                    _freeSpinsBg = _currentSlot.GetFreeSpinsBackground();
                }

                return _freeSpinsBg;
            }
        }

        private BaseSoundSceneObject FreeSpinsBgSound
        {
            get
            {
                // The first read also moves the found sound out of the background.
                // ExtractFreeSpinsBgSound reads this property again, and by then it returns the
                // cached field instead of recursing.
                if (_freeSpinsBgSound == null && FreeSpinsBg != null)
                {
                    _freeSpinsBgSound = FreeSpinsBg.FindByType<BaseSoundSceneObject>().FirstOrDefault();
                    if (_freeSpinsBgSound != null)
                    {
                        ExtractFreeSpinsBgSound();
                    }
                }

                return _freeSpinsBgSound;
            }
        }

        protected void ExtractFreeSpinsBgSound()
        {
            if (FreeSpinsBgSound != null)
            {
                FreeSpinsBgSound.Stop();
                FreeSpinsBg.RemoveChild(FreeSpinsBgSound);
                _currentSlot.AddChild(FreeSpinsBgSound);
            }
        }

        protected void InlineFreeSpinsBgSound()
        {
            if (FreeSpinsBgSound != null)
            {
                FreeSpinsBgSound.Stop();
                _currentSlot.RemoveChild(FreeSpinsBgSound);
                FreeSpinsBg.AddChild(FreeSpinsBgSound);
            }
        }

        private void ShowFreeSpinsBg()
        {
            // Reattaches the sound under the background before the state events are posted; the
            // sound is stopped first in both directions of the move.
            InlineFreeSpinsBgSound();

            if (FreeSpinsBg != null)
            {
                // Two events in fixed order: "default", then "gift_sound" when the next spin is a
                // gift and "show" otherwise.
                FreeSpinsBg.StateMachine
                    .PostEvent(new ParamEvent<FastString>("default"));
                FreeSpinsBg.StateMachine
                    .PostEvent(new ParamEvent<FastString>(_isGiftSpins ? "gift_sound" : "show"));
            }
        }
    }
}
