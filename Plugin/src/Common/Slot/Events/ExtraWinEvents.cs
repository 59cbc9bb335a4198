/*
 * Events for extra-win presentations such as big, mega and five-of-a-kind wins, level rewards and
 * promotion wins. Each derives from BaseExtraWin and carries an Awaiter handed in by the sender.
 * The subclasses add scene paths, animation state names, amounts or counts where the presentation
 * needs them.
 */
using ReelsEngine;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Events
{
    public class ExtraWinEvents
    {
        /// <summary>
        /// Holds the Awaiter shared by every extra-win event; subclasses pass theirs to the
        /// protected constructor.
        /// </summary>
        public abstract class BaseExtraWin
        {
            public Awaiter Awaiter { get; private set; }

            protected BaseExtraWin(Awaiter awaiter)
            {
                Awaiter = awaiter;
            }
        }

        public class LevelReward : BaseExtraWin
        {
            /// <summary>
            /// Declares a second Awaiter of type Awaiter&lt;bool&gt; that hides the base property;
            /// the constructor fills both from one argument, so code holding the event as
            /// BaseExtraWin reads the same object through the base Awaiter.
            /// </summary>
            public Awaiter<bool> Awaiter { get; private set; }
            public LevelRewards Rewards { get; private set; }
            public RateStatus RateStatus { get; private set; }
            public LevelReward(Awaiter<bool> awaiter, LevelRewards levelRewards, RateStatus rateStatus) : base(awaiter)
            {
                Awaiter = awaiter;
                Rewards = levelRewards;
                RateStatus = rateStatus;
            }
        }

        public class FiveOfKinde : BaseExtraWin
        {
            public FiveOfKinde(Awaiter awaiter) : base(awaiter)
            {
            }
        }

        public class MegaWin : BaseExtraWin
        {
            public MegaWin(Awaiter awaiter) : base(awaiter)
            {
            }
        }

        public class BigWin : BaseExtraWin
        {
            public BigWin(Awaiter awaiter) : base(awaiter)
            {
            }
        }

        /// <summary>
        /// Carries a scene path, an animation state name, a fade value and a coin amount alongside
        /// the Awaiter.
        /// </summary>
        public class CustomExtraWin : BaseExtraWin
        {
            public string ScenePath { get; private set; }
            public string StateAnim { get; private set; }
            public float Fade { get; private set; }
            /// <summary>
            /// Defaults to 0 when the constructor's coins argument is omitted.
            /// </summary>
            public long Coins { get; private set; }
            public CustomExtraWin(Awaiter awaiter, string scenePath, string stateAnim, float fade, long coins = 0)
                : base(awaiter)
            {
                Fade = fade;
                ScenePath = scenePath;
                StateAnim = stateAnim;
                Coins = coins;
            }
        }

        public class RateUs : BaseExtraWin
        {
            public RateUs(Awaiter awaiter) : base(awaiter)
            {
            }
        }
        public class FreeDoubleXP : BaseExtraWin
        {
            public FreeDoubleXP(Awaiter awaiter) : base(awaiter)
            {
            }
        }

        public class NKindeInRow : BaseExtraWin
        {
            public int Count { get; private set; }
            public string ScenePath { get; private set; }
            public NKindeInRow(Awaiter awaiter, int count, string scenePath) : base(awaiter)
            {
                Count = count;
                ScenePath = scenePath;
            }
        }

        /// <summary>
        /// Carries the win amount and the multiplier as given; the class does not combine them.
        /// </summary>
        public class PromotionWin : BaseExtraWin
        {
            public long WinAmount { get; private set; }
            public long Multiplier { get; private set; }
            public string ScenePath { get; private set; }
            public PromotionWin(Awaiter awaiter, long winAmount, long multiplier, string scenePath) : base(awaiter)
            {
                WinAmount = winAmount;
                Multiplier = multiplier;
                ScenePath = scenePath;
            }
        }
    }
}
