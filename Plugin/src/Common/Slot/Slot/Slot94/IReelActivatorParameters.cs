/*
 * Declares parameters that locate an icon on a reel and select an animation number.
 */
namespace Plugin.Common.Slot.Slot.Slot94
{
    public interface IReelActivatorParameters
    {
        int ReelNumber { get; }
        int IconPosition { get; }
        int IconIndex { get; }
        int AnimationNumber { get; }
    }
}
