using Evtero;
using Slots.Common.Utils;

namespace Slots.Common
{
    /// <summary>
    /// The engine's game as the slots framework and its machines see it.
    /// </summary>
    public class SlotsGame : Game
    {
        public SlotsGame(IPlatform platform) : base(platform)
        {
            DeviceScreen = new DeviceScreen(() => GraphicsDevice.CoordinateSystem);
        }

        public DeviceScreen DeviceScreen { get; private set; }
    }
}
