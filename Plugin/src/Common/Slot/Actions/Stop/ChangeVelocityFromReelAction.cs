/*
 * Builds a one-shot action that, when run, gives every reel after a given reel the stored velocity
 * and duration.
 */
using Evtero;
using Evtero.Actions;
using ReelsEngine;

namespace Plugin.Common.Slot.Actions.Stop
{
    internal class ChangeVelocityFromReelAction : BaseAction
    {
        private readonly ReelEngine _engine;
        private readonly int _startReelId;
        private readonly Vector2D _velocity;
        private readonly int _duration;

        internal ChangeVelocityFromReelAction(ReelEngine engine, int startReelId, Vector2D velocity, int duration)
        {
            _engine = engine;
            _startReelId = startReelId;
            _velocity = velocity;
            _duration = duration;
        }

        protected override AbstractIntervalAction Build()
        {
            return new FuncAction(() =>
                                      {
                                          // Starts one past _startReelId: with startReelId 1 and
                                          // ReelCount 5, reels 2, 3 and 4 change; a start id at or
                                          // past the last reel changes none.
                                          for (var reel = _startReelId + 1; reel < _engine.ReelConfig.ReelCount; reel++)
                                          {
                                              _engine.ChangeVelocity(reel, _velocity, _duration);
                                          }
                                      }, false);
        }
    }
}
