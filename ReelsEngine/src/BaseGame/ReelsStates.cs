using Evtero;

namespace ReelsEngine.BaseGame
{
    /// <summary>
    /// The names of the reel game's states, and the moves between them by name.
    /// </summary>
    public static class ReelsStates
    {
        public static readonly FastString Idle = "Idle";
        public static readonly FastString MakeRequest = "MakeRequest";
        public static readonly FastString Stopping = "Stopping";
        public static readonly FastString Stop = "Stop";
        public static readonly FastString NextProcess = "NextProcess";
        public static readonly FastString RegularSpin = "RegularSpin";
        public static readonly FastString AutoSpin = "AutoSpin";
        public static readonly FastString StartFreeSpin = "StartFreeSpin";
        public static readonly FastString FreeSpin = "FreeSpin";
        public static readonly FastString EndFreeSpin = "EndFreeSpin";
        public static readonly FastString FreeSpinRecovery = "FreeSpinRecovery";
        public static readonly FastString StartReSpin = "StartReSpin";
        public static readonly FastString ReSpin = "ReSpin";
        public static readonly FastString LastReSpin = "LastReSpin";
        public static readonly FastString EndReSpin = "EndReSpin";
        public static readonly FastString ReSpinRecovery = "ReSpinRecovery";
        public static readonly FastString Scatter = "Scatter";
        public static readonly FastString Bonus = "Bonus";

        /// <summary>
        /// Asks the logic to move to the state; nothing happens when the active state has no
        /// transition to it.
        /// </summary>
        public static void GoTo(BaseGameLogic logic, FastString state)
        {
            logic.GoTo(state);
        }

        public static bool ActiveStateIs(BaseGameLogic logic, FastString state)
        {
            return logic.ActiveStateIs(state);
        }

        /// <summary>
        /// Ends what the active state is playing (its enter action).
        /// </summary>
        public static void EndActiveState(BaseGameLogic logic)
        {
            logic.EndActiveState();
        }
    }
}
