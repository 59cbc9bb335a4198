/*
 * Fans reel animation calls out to a list of activators so several effects act as one: Start and
 * Stop reach each activator in turn, and AnimationDuration reports the longest of their durations.
 * The constructor stores the list reference it is given, so later changes made through
 * WrapedActivators or the caller's list affect later calls.
 */
using System.Collections.Generic;

namespace ReelsEngine
{
    /// <summary>
    /// Forwards every call to each wrapped activator in list order.
    /// </summary>
    public class CompositeReelAnimationActivator
        : IReelAnimationActivator
    {
        #region Properties

        private readonly IList<IReelAnimationActivator> _wrapedActivators;

        #endregion

        public CompositeReelAnimationActivator(IList<IReelAnimationActivator> wrapedActivators)
        {
            _wrapedActivators = wrapedActivators;
        }

        /// <summary>
        /// The cast makes this call the list constructor instead of itself; with no arguments the
        /// list is empty, so Start and Stop do nothing and the duration is 0.
        /// </summary>
        public CompositeReelAnimationActivator(params IReelAnimationActivator[] wrapedActivators)
            : this((IList<IReelAnimationActivator>)wrapedActivators)
        {
        }

        public IList<IReelAnimationActivator> WrapedActivators { get { return _wrapedActivators; } }

        #region Implementation of IReelAnimationActivator

        /// <summary>
        /// Engine is kept here only and is not passed on to the wrapped activators.
        /// </summary>
        public ReelEngine Engine { get; set; }

        public void Deinitialize()
        {
            
        }

        public void Start(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            foreach (var animationActivator in _wrapedActivators)
            {
                animationActivator.Start(reelNum, iconPosition, iconIndex, animationNum);
            }
        }

        public void Stop(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            foreach (var animationActivator in _wrapedActivators)
            {
                animationActivator.Stop(reelNum, iconPosition, iconIndex, animationNum);
            }
        }

        /// <summary>
        /// Takes the longest of the wrapped durations, since activators are played together.
        /// </summary>
        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            // Starting at 0 means an empty list, or durations that are all zero or negative,
            // yields 0; durations 0.5, 1.2 and 0.8 give 1.2.
            float longestTime = 0f;

            foreach (var animationActivator in _wrapedActivators)
            {
                float duration = animationActivator.AnimationDuration(reelNumber, iconPosition, iconIndex, animationNumber);
                if (duration > longestTime)
                {
                    longestTime = duration;
                }
            }

            return longestTime;
        }

        #endregion
    }
}
