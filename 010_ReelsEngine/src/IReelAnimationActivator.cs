namespace ReelsEngine
{
    /// <summary>
    /// Plays an animation (wild, anticipator, feature) over one cell of the reels.
    /// </summary>
    public interface IReelAnimationActivator
    {
        ReelEngine Engine { get; set; }

        void Start(int reelNum, int iconPosition, int iconIndex, int animationNum);

        void Stop(int reelNum, int iconPosition, int iconIndex, int animationNum);

        float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber);

        void Deinitialize();
    }
}
