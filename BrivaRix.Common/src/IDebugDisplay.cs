using Evtero;

namespace BrivaRix.Common
{
    /// <summary>
    /// Developer information about the running game, updated once per frame after the stages.
    /// </summary>
    public interface IDebugDisplay
    {
        void Update(GameTime time);
    }
}
