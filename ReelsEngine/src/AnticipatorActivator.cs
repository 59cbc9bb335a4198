/*
 * Drives one anticipator scene object per reel by posting state-change events to that object's
 * state machine. The list is indexed by reel number, and the name convention supplies the state
 * name. Start posts the start state for the given animation number. Stop posts the stop state.
 * AnimationDuration reads the length of the action stored under the start state name. Start and
 * Stop skip a null list, a reel past the list end and a null entry, so the list may be shorter
 * than the number of reels.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Events;
using Evtero.Scene;

namespace ReelsEngine
{
    public class AnticipatorActivator : IReelAnimationActivator
    {
        #region Properties

        private IList<SceneObject> _anticipators;

        private IReelAnimationNameConvention _nameConvention;

        public AnticipatorActivator(IList<SceneObject> anticipators, IReelAnimationNameConvention nameConvention)
        {
            _anticipators = anticipators;
            _nameConvention = nameConvention;
        }

        /// <summary>
        /// Falls back to AnticipatorNameConvention, whose start and stop names do not depend on the
        /// animation number.
        /// </summary>
        public AnticipatorActivator(IList<SceneObject> anticipators)
            : this(anticipators, new AnticipatorNameConvention())
        {
        }

        #endregion

        #region Implementation of IReelAnimationActivator

        public ReelEngine Engine { get; set; }
        
        public void Deinitialize()
        {
            
        }

        /// <summary>
        /// Only reelNum and animationNum are read. A negative reelNum passes the Count check and
        /// then throws from the list indexer.
        /// </summary>
        public void Start(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            if (_anticipators != null && reelNum < _anticipators.Count && _anticipators[reelNum] != null)
                _anticipators[reelNum]
                    .StateMachine.PostEvent(new ParamEvent<FastString>(_nameConvention.GetStartStateName(animationNum)));
        }

        public void Stop(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            if (_anticipators != null && reelNum < _anticipators.Count && _anticipators[reelNum] != null)
                _anticipators[reelNum]
                    .StateMachine.PostEvent(new ParamEvent<FastString>(_nameConvention.GetStopStateName()));
        }

        /// <summary>
        /// Duration is that of the action named like the start state, or 0 when the reel has no
        /// anticipator or no such action. Unlike Start and Stop, this does not check for a null
        /// list.
        /// </summary>
        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            if (reelNumber < _anticipators.Count && _anticipators[reelNumber] != null)
            {
                if (_anticipators[reelNumber].Actions.TryGetValue(_nameConvention.GetStartStateName(animationNumber), out var action))
                {
                    return action.Duration;
                }
            }

            return 0;
        }

        #endregion
    }
}
