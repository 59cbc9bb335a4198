using Evtero.Scene;

namespace ReelsEngine
{
    /// <summary>
    /// Gives the scene object and the sound of each icon.
    /// </summary>
    public interface IIconModel
    {
        int IconCount(int reelIndex);

        /// <summary>
        /// Without the second argument the animated icon is returned (its actions are what callers
        /// read).
        /// </summary>
        SceneObject Icon(int iconIndex, bool animated = true, int reelIndex = 0);

        BaseSoundSceneObject GetIconSound(int iconIndex);
    }
}
