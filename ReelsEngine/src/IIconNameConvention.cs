namespace ReelsEngine
{
    /// <summary>
    /// Names an icon's static or animated scene object and its sound.
    /// </summary>
    public interface IIconNameConvention
    {
        string GetName(int iconIndex, bool isAnimated = false);

        string GetSoundName(int iconIndex);
    }
}
