/*
 * Bet manager pinned to the start response's line count. Reads return _maxLines and every write
 * stores _maxLines. Because the step is set to the maximum after the base constructor runs,
 * increasing or decreasing the lines stays at the maximum.
 */
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.VideoSlot
{
    class StaticLinesBetManager : BetManager
    {

        public StaticLinesBetManager(int subGameId, StartGameResponse startConfig, GameSession gameSession, IEventAggregator eventAggregator)
            : base(subGameId, startConfig, gameSession, eventAggregator, 1)
        {
            LineStep = MaxLinesCount;
        }

        public override int MaxLinesCount { get { return _maxLines; } }

        public override int LinesCount
        {
            get { return _maxLines; }
            set { base.LinesCount = _maxLines; }
        }
    }
}
