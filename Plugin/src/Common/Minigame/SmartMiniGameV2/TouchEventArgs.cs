/*
 * Event data wrapping one Touch, set in the constructor and read-only from outside.
 */
using Evtero;
using Evtero.Input;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero.States;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    public class TouchEventArgs : System.EventArgs
    {
        public Touch Touch { get; private set; }

        public TouchEventArgs(Touch touch)
        {
            Touch = touch;
        }
    }
}
