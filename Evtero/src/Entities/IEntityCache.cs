namespace Evtero.Entities
{
    /// <summary>
    /// Entities kept by reel and line.
    /// </summary>
    public interface IEntityCache
    {
        Entity this[int reelIndex, int lineIndex] { get; set; }

        Entity[] this[int reelIndex] { get; }
    }
}
