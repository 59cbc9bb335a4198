/*
 * Wraps each win-line animation from the base custom-bonus builder in a two-part sequence whose
 * first part plays fast-cash lines. The regular, free-spin, scatter, bonus and auto-spin overrides
 * all pass their win lines, view reels, sounds and config to BuildFastCashLineAnimation. That
 * method filters out the fast-cash lines and hands them to the injected animator, or returns an
 * empty action when none match. The base builder's own animation is always placed second in the
 * sequence.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;


#endregion

namespace Plugin.Common.Slot.Slot.Slot77
{
    /// <summary>
    /// Plays the fast-cash line animation before each kind of win-line animation from the base
    /// builder.
    /// </summary>
    internal class JekyllsJackpotActionPlanBuilder : CustomBonusActionPlanBuilder
    {
        /// <summary>
        /// Every argument except the fast-cash animator goes unchanged to the base builder; the
        /// animator is kept for BuildFastCashLineAnimation.
        /// </summary>
        public JekyllsJackpotActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName,
            IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator,
            List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, ICustomBonusGraphicsSlotParams bonusParams,
            JekyllsJackpotFastCashLineAnimator fastCashLineAnimator)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator, bonusParams)
        {
            _fastCashLineAnimator = fastCashLineAnimator;
        }

        public override AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines,List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            // The fast-cash part comes first in every override; when there are no fast-cash lines
            // it is an empty action, so only the base animation plays.
            return new SequenceAction(
                BuildFastCashLineAnimation(winLines, viewReels, sounds, config),
                base.BuildRegularLineAnimation(winLines, viewReels, config, sounds)
                );
        }

        /// <summary>
        /// BuildFastCashLineAnimation takes sounds before config, the reverse of the base methods'
        /// order, so the arguments are swapped between the two calls.
        /// </summary>
        public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            return new SequenceAction(
                BuildFastCashLineAnimation(winLines, viewReels, sounds, config),
                base.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds)
                );
        }

        /// <summary>
        /// The anticipation config goes only to the base scatter animation; the fast-cash part does
        /// not take it.
        /// </summary>
        public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig,
            IReelSoundModel sounds)
        {
            return new SequenceAction(
                BuildFastCashLineAnimation(winLines, viewReels, sounds, config),
                base.BuildScatterLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds)
                );
        }

        /// <summary>
        /// As with scatter wins, the anticipation config is passed only to the base bonus
        /// animation.
        /// </summary>
        public override AbstractIntervalAction BuildBonusLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig,
            IReelSoundModel sounds)
        {
            return new SequenceAction(
                BuildFastCashLineAnimation(winLines, viewReels, sounds, config),
                base.BuildBonusLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds)
                );
        }

        public override AbstractIntervalAction BuildAutoSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            return new SequenceAction(
                BuildFastCashLineAnimation(winLines, viewReels, sounds, config),
                base.BuildAutoSpinsLineAnimation(winLines, viewReels, config, sounds)
                );
        }


        #region FastCash
        /// <summary>
        /// Set only in the constructor; it is protected, so derived builders can reach it.
        /// </summary>
        protected readonly JekyllsJackpotFastCashLineAnimator _fastCashLineAnimator;

        /// <summary>
        /// Virtual, so a subclass can change how fast-cash lines are chosen or animated for all
        /// five overrides at once.
        /// </summary>
        protected virtual AbstractIntervalAction BuildFastCashLineAnimation(IEnumerable<Line> winLines, List<List<int>> viewReels,
            IReelSoundModel soundModel, ISpinConfig config)
        {
            // A fast-cash win is a line with index 0 that covers exactly one icon; the same test
            // picks these lines in JekyllsJackpotFastCashComponent.
            var winLinesFastCash = winLines.Where(line => line.LineIndex == 0 && line.IconsIndexes.Count == 1).ToList();
            if (winLinesFastCash.Count > 0)
            {
                // Only the matching lines are passed on, so the animator never sees ordinary wins.
                return _fastCashLineAnimator.BuildFastCashLineAnimation(winLinesFastCash, viewReels, soundModel, config);
            }
            // Returning an empty action lets every override build the same two-part sequence
            // whether or not any line matches.
            return new EmptyAction();
        }
        #endregion
    }
}
