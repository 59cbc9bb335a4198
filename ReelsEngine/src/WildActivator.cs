/*
 * Drives one wild scene object per reel through its state machine. Start resets the wild to
 * "default" and posts either "cycle" or the convention's start state; Stop posts the stop state.
 * AnimationDuration reads the enter-action duration of the start state. Icon position and index
 * are ignored, and reels past the end of the list are skipped.
 */
using Evtero;
using Evtero.Events;
using Evtero.Scene;
using System.Collections.Generic;
using System.Linq;

namespace ReelsEngine
{
    public class WildActivator : IReelAnimationActivator
    {
        public static int CycleAnimation = int.MaxValue;

        IList<SceneObject> _wilds;
        IReelAnimationNameConvention _nameConvention;

        public WildActivator(IList<SceneObject> wilds, IReelAnimationNameConvention nameConvention)
        {
            _wilds = wilds;
            _nameConvention = nameConvention;
        }

        /// <summary>
        /// Uses WildNameConvention when no convention is given.
        /// </summary>
        public WildActivator(IList<SceneObject> wilds)
            : this(wilds, new WildNameConvention())
        {
        }

        public ReelEngine Engine { get; set; }

        public void Deinitialize()
        {
        }

        public void Start(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            
            if (reelNum < _wilds.Count)
            {
                // Posting "default" first sends the reset ahead of the requested animation.
                _wilds[reelNum].StateMachine.PostEvent(new ParamEvent<FastString>("default"));

                var anim = animationNum == CycleAnimation ?
                    FastString.Make("cycle") : _nameConvention.GetStartStateName(animationNum);

                _wilds[reelNum].StateMachine.PostEvent(new ParamEvent<FastString>(anim));
            }
            
        }
     
        public void Stop(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            if (reelNum < _wilds.Count)
            {
                _wilds[reelNum].StateMachine.PostEvent(new ParamEvent<FastString>(_nameConvention.GetStopStateName()));
            }
        }

        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            var animationName = animationNumber == CycleAnimation ?
                FastString.Make("cycle") : _nameConvention.GetStartStateName(animationNumber);

            if (reelNumber < _wilds.Count)
            {

                // The state must exist, since its EnterAction is read without a null check; a
                // missing enter action gives 0.
                var state = _wilds[reelNumber].StateMachine.FindStateById<Evtero.States.State>(animationName);
                var action = state.EnterAction;

                return action == null ? 0f : action.Duration;
            }

            return 0f;
        }
    }
}
