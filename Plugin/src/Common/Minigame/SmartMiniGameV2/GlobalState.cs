/*
 * Pairs a state name with its FastString value; both remain settable after construction.
 */
using Evtero;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    public class GlobalState
    {
        public string StateName { get; set; }
        public FastString StateValue { get; set; }

        public GlobalState(string name, FastString state)
        {
            StateName = name;
            StateValue = state;
        }
    }
}
