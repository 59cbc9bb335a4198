using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot111
{
    /// <summary>
    /// This game's reels run on the standard reel engine; what is its own is the icon enumerator
    /// from Slot111GraphicsSlotParams, which the engine is given through the environment.
    /// </summary>
    internal class Slot111ReelEngineComponent : BaseReelEngineComponent
    {
    }
}
