/*
 * Per-frame Update plus Pause and Resume hooks.
 */
using Evtero;

namespace BrivaRix.Common.Stages
{
    public interface IGameListener
    {
        void Update(GameTime time);

        void Pause();

        void Resume();
    }
}
