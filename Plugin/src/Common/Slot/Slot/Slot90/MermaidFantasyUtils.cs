/*
 * Static helpers shared by the wild animation component and the response providers: three reusable
 * wait actions that hold back reels while wilds animate, and a random ordinary icon picker. Init
 * must run before the delay methods, or the array holds nulls.
 */
using System;
using System.Linq;
using Evtero;
using Evtero.Actions;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot90
{
    class MermaidFantasyUtils
    {
        static readonly WaitAction[] _wildDelayActions = new WaitAction[3];
        static readonly Random _random = new Random();
        public static void Init()
        {
            for (int i = 0; i < _wildDelayActions.Length; i++)
            {
                _wildDelayActions[i] = new WaitAction { Skip = true };
            }
        }
        /// <summary>
        /// Short reels get a fresh EmptyAction. Other reels map to a slot by subtracting the short
        /// reel count, so slot i is the action that DelayReel(i) toggles.
        /// </summary>
        public static AbstractIntervalAction GetReelWildsDelay(int reelIndex)
        {
            if (!MermaidFantasyConstats.SHORT_REELS.Contains(reelIndex))
            {
                return _wildDelayActions[reelIndex - MermaidFantasyConstats.SHORT_REELS.Length];
            }
            return new EmptyAction();
        }
        public static void DelayReel(int reelIndex, bool enable)
        {
            _wildDelayActions[reelIndex].Skip = !enable;
        }
        /// <summary>
        /// Next excludes its upper bound, hence the +1, so any integer from the first to the last
        /// ORDINARY_ICONS entry inclusive may be returned.
        /// </summary>
        public static int GetRandomIndex()
        {
            return _random.Next(MermaidFantasyConstats.ORDINARY_ICONS.First(), MermaidFantasyConstats.ORDINARY_ICONS.Last() + 1);
        }
    }
}
