using Evtero.Scene;

namespace ReelsEngine
{
    /// <summary>
    /// The sounds of one spin type; any of them may be null.
    /// </summary>
    public interface IReelSoundModel
    {
        BaseSoundSceneObject GetStopReelSound();

        BaseSoundSceneObject GetStartSpinSound();

        BaseSoundSceneObject GetWinSound();

        BaseSoundSceneObject GetAnticipatorSound(int reel, int anticipator);

        BaseSoundSceneObject GetReelAccelerationSound();
    }
}
