/*
 * Bet and line change notifications. BetCountChanged and its two subclasses carry a count plus the
 * total bet, with a max-bet flag that the three-argument constructors set. BetInfoChanged and
 * BetAndLinesChanged stand alone: the first has two mutable flags, and the second has fixed lines,
 * bet and total bet values.
 */
namespace Plugin.Common.Slot.Events
{
    public class BetEvents
    {
        public class BetCountChanged : BaseCountEvent
        {
            public long TotalBet { get; private set; }
            /// <summary>
            /// Stays false unless a subclass's three-argument constructor sets it; the base class
            /// never assigns it.
            /// </summary>
            public bool IsMaxBetButtonPressed { get; protected set; }

            public BetCountChanged(long count, long totalBet)
                : base(count)
            {
                TotalBet = totalBet;
            }
        }

        public class LinesChanged : BetCountChanged
        {
            /// <summary>
            /// Both constructors start it at true, and it has a public setter, so a receiver can
            /// clear it.
            /// </summary>
            public bool Draw { get; set; }
            public LinesChanged(long count, long totalBet) : base(count, totalBet)
            {
                Draw = true;
            }

            public LinesChanged(long count, long totalBet, bool isMaxBet) : base(count, totalBet)
            {
                Draw = true;
                IsMaxBetButtonPressed = isMaxBet;
            }
        }

        public class BetChanged : BetCountChanged
        {
            public BetChanged(long count, long totalBet) : base(count, totalBet)
            {
            }

            public BetChanged(long count, long totalBet, bool isMaxBet) : base(count, totalBet)
            {
                IsMaxBetButtonPressed = isMaxBet;
            }
        }

        public class BetInfoChanged
        {
            public bool IsMaxLines { get; set; }

            public bool IsMaxBet { get; set; }
        }

        public class BetAndLinesChanged
        {
            public int LinesCount { get; private set; }

            public long Bet { get; private set; }

            public long TotalBet { get; private set; }

            public BetAndLinesChanged(int linesCount, long bet, long totalBet)
            {
                LinesCount = linesCount;
                Bet = bet;
                TotalBet = totalBet;
            }
        }
    }
}
