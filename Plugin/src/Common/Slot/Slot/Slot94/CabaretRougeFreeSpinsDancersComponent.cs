/*
 * Free-spins variant of the dancer, using icon 13 and the second wild scene. A dancer appears when
 * any icon on the last reel matches. The anticipation object on that reel plays a pattern chosen
 * from how many rows match and from which end; a separate show dancer then plays the same pattern
 * before the base appearance runs. The walk is added to the free-spin request transition, and gift
 * spins and the end of free spins redraw reel 0 as the ordinary dancer.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Evtero;
using Evtero.Events;
using Evtero.Scene;
using ReelsEngine;
using BrivaRix.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot94
{
    class CabaretRougeFreeSpinsDancersComponent : CabaretRougeBaseDancersComponent
    {
        protected override int PathIndex { get { return 2; } }
        protected override int IconIndex { get { return 13; } }
        private List<int> _reel;
        private SceneObject _showDancer;
        private SceneObject _wildAppear;
        private BaseSoundSceneObject _wildAppearSound;
        private BaseSoundSceneObject _transformSound;

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            base.ProcessEnvironment(environment);
            _gameStateMachine.GiftSpin.Entered += ChangeFreeSpinIcon;
            _gameStateMachine.EndOfFreeSpins.Exited += ChangeFreeSpinIcon;
            _gameStateMachine.FreeSpinToMakeRequest.Triggered += ToMakeRequestOnTriggered;
            // The show dancer is moved out of the dancer scene onto the last reel's holder, one
            // draw order above the icons holder, and stays hidden until it is needed.
            _showDancer = _scene.BFSearch<SceneObject>("wild_show");
            _scene.RemoveChild(_showDancer);
            var iconsHolder = _slotScene.BFSearch<SceneObject>("icons_holder");
            _wildAppear = _slotScene.BFSearch<SceneObject>("wild_anticipation_reel4");
            _showDancer.DrawOrder = iconsHolder.DrawOrder + 1;
            _reelsPoints[_slotParams.SlotColumns - 1].AddChild(_showDancer);
            Utils.SetVisibility(_showDancer, false);

            {
                // These sounds come from the slot scene rather than the sounds scene.
                var soundsObject = _slotScene.BFSearch<SceneObject>("girl_stop");
                _wildAppearSound = soundsObject.Components.All[0] as BaseSoundSceneObject;

                soundsObject = _slotScene.BFSearch<SceneObject>("girl_show");
                _transformSound = soundsObject.Components.All[0] as BaseSoundSceneObject;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            AddAnimation(_gameStateMachine.FreeSpinToMakeRequest);
        }

        /// <summary>
        /// Also stores the reel for AppearDancer, which Run calls only after this check.
        /// </summary>
        protected override bool IsNeedRun(List<int> lastReel)
        {
            _reel = lastReel;
            return lastReel.Any(icon => icon == IconIndex);
        }

        protected override async Task AppearDancer(Awaiter<bool> awaiter)
        {
            awaiter.AddRef();
            var isFirst = _reel[0] == IconIndex;
            // count is the number of matches minus one. A full reel gives static; otherwise the
            // prefix shows which end is covered. For example, [13,13,5,5] gives "down1" and
            // [5,5,5,13] gives "up0".
            var count = -1;
            count += _reel.Count(t => t == IconIndex);

            var state = count == _reel.Count - 1 ? STATIC_PATTERN: (isFirst ? "down" : "up") + count;

            var holderRow = FindRowPosition(_reel, IconIndex, 4);
            var entity = _reelEngine.GetStopedEntity(_slotParams.SlotColumns - 1, holderRow);

            _wildAppearSound.Play();
            await _wildAppear.PostStateMachineEventAsync(state);
            _wildAppear.PostStateMachineEvent(DEFAULT_PATTERN);
            if (entity != null)
            {
                // The entity gets draw index -1 only after the anticipation pattern has finished.
                entity.Set(_drawIdx, -1);
            }
            Utils.SetVisibility(_showDancer, true);
            _transformSound.Play();
            // The static pattern is posted without waiting; other patterns are awaited to their
            // end.
            if (state == STATIC_PATTERN)
            {
                _showDancer.PostStateMachineEvent(state);
            }
            else
            {
                await _showDancer.PostStateMachineEventAsync(state);
            }
            _showDancer.PostStateMachineEvent(DEFAULT_PATTERN);
            Utils.SetVisibility(_showDancer, false);
            // The base appearance adds the dancer and plays the background animation; only after
            // it does the reference object become visible.
            await base.AppearDancer(awaiter);
            Utils.SetVisibility(_referenceObject, true);
            awaiter.Release();
        }

        /// <summary>
        /// Returns the first matching row when the reel does not start with the icon. Otherwise it
        /// returns matches minus length: [13,13,5,5] with length 4 gives -2, and a reel where every
        /// row matches gives 0.
        /// </summary>
        private int FindRowPosition(List<int> reel, int longIconIndex, int length)
        {
            var count = 0;
            var isFirst = reel[0] == longIconIndex;
            for (int i = 0; i < reel.Count; i++)
            {
                if (reel[i] == longIconIndex)
                {
                    if (isFirst)
                    {
                        count++;
                    }
                    else
                    {
                        return i;
                    }
                }
            }
            if (count == reel.Count)
            {
                return 0;
            }
            return count - length;
        }

        /// <summary>
        /// On entering a gift spin and on leaving free spins, if respins have finished with a
        /// transform pending, reel 0 is redrawn with the ordinary dancer's index.
        /// </summary>
        private void ChangeFreeSpinIcon()
        {
            if (IsFinishRespin)
            {
                ApplayShift(false, 0, true);
            }
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            if (_gameStateMachine != null)
            {
                _gameStateMachine.GiftSpin.Entered -= ChangeFreeSpinIcon;
                _gameStateMachine.EndOfFreeSpins.Exited -= ChangeFreeSpinIcon;
                _gameStateMachine.FreeSpinToMakeRequest.Triggered -= ToMakeRequestOnTriggered;
            }
        }

    }
}
