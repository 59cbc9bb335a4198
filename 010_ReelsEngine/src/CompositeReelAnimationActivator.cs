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

        public CompositeReelAnimationActivator(params IReelAnimationActivator[] wrapedActivators)
            : this((IList<IReelAnimationActivator>)wrapedActivators)
        {
        }

        public IList<IReelAnimationActivator> WrapedActivators { get { return _wrapedActivators; } }

        #region Implementation of IReelAnimationActivator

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
        /// Sums the wrapped durations rather than taking the longest, so activators played together
        /// report their total.
        /// </summary>
        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            float longestTime = 0f;

            foreach (var animationActivator in _wrapedActivators)
            {
                longestTime += animationActivator.AnimationDuration(reelNumber, iconPosition, iconIndex, animationNumber);
            }

            return longestTime;
        }

        #endregion
    }
}
