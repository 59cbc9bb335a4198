namespace ReelsEngine
{
    /// <summary>
    /// Plays an animation (wild, anticipator, feature) over one cell of the reels.
    /// </summary>
    public interface IReelAnimationActivator
    {
        ReelEngine Engine { get; set; }

        void Start(int reelNum, int iconPosition, int iconIndex, int animationNum);

        /// <summary>
        /// Without arguments (-1 each) it stops whatever it plays.
        /// </summary>
        void Stop(int reelNum = -1, int iconPosition = -1, int iconIndex = -1, int animationNum = -1);

        float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber);

        void Deinitialize();
    }
}
