/*
 * Stops one reel on a given set of icons by wrapping the engine's Stop call in a FuncAction, which
 * BaseAction builds and starts on Begin.
 */
using System.Collections.Generic;
using Evtero.Actions;
using ReelsEngine;

namespace Plugin.Common.Slot.Actions.Stop
{
    internal class ReelStopAction : BaseAction
    {
        private readonly ReelEngine _engine;
        private readonly int _reelId;
        /// <summary>
        /// The sequence is not enumerated here. It reaches the engine only when the action runs.
        /// </summary>
        private readonly IEnumerable<int> _iconsOnReel;

        internal ReelStopAction(ReelEngine engine, int reelId, IEnumerable<int> iconsOnReel)
        {
            _engine = engine;
            _reelId = reelId;
            _iconsOnReel = iconsOnReel;
        }

        protected override AbstractIntervalAction Build()
        {
            // Stops one reel on the given icons.
            return new FuncAction(() => {_engine.Stop(_reelId, _iconsOnReel);}, true);
        }
    }
}
