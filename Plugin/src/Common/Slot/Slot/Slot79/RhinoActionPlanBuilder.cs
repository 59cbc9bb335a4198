/*
 * Builds the win animations for the Rhino slot, running a wild-icon animation alongside the
 * standard line blinking. Each public build method prepares the line data and calls
 * GetWildsAnimation, which returns the wild action and a blink duration. It then combines them
 * with the line and sound actions from ActionPlans. ContainsWilds decides whether a wild animation
 * is built at all, by decoding each winning icon's flat index against the visible reels.
 * GetBoundColor folds icon variants onto one base index, so the variants share a bound-line color.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot79
{
    internal class RhinoActionPlanBuilder : NWaysActionPlanBuilder
    {
        /// <summary>
        /// Icon ids that trigger the wild animation: the indexes of WildIcons plus RHINO_ICONS,
        /// with duplicates dropped by Union.
        /// </summary>
        private readonly List<int> _triggeredIcons;
        private readonly RhinoWildAnimationBuilder _animationBuilder;

        public RhinoActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
            FastString animationName, IList<IReelAnimationActivator> anticipatorActivator,
            IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator,
            List<IconDescr> wildIcons, IWildEnumerator wildEnumerator) : base(engine, lineModel, lineRenderer, animationName,
            anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator, new List<int>(0))
        {
            // Union keeps first-seen order, so WildIcons with indexes 2 and 3 give 2, 3, 17.
            _triggeredIcons = WildIcons.Select(w => w.IconIndex).Union(RhinoConstants.RHINO_ICONS).ToList();
            // The builder gets the same list instance that ContainsWilds checks.
            _animationBuilder = new RhinoWildAnimationBuilder(_triggeredIcons, engine);
        }

        public override AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines, List<List<int>> viewReels,
            ISpinConfig config, IReelSoundModel sounds)
        {
            var data = CreateAnimationSingleLinesData(winLines, viewReels);
            // blinkDuration is set by GetWildsAnimation, so the call has to come before the line
            // animations that take it.
            var wildAnimation = GetWildsAnimation(winLines, viewReels, config, out var blinkDuration);
            
            // The RepeatAction wraps only the wild and line animations, and the line sound runs
            // beside it.
            return new ParallelAction(
                new RepeatAction(new ParallelAction(wildAnimation, 
                    ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data, animationName, blinkDuration, config.BlinkIterations,
                WildIcons, WildEnumerator, viewReels, wildActivator))), 
                Sounds.StartLineSound(engine, data, animationName, blinkDuration, config.BlinkIterations, sounds, WildIcons,
                    WildEnumerator, viewReels, wildActivator));
        }

        public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines,
            List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            // With no winning lines the plan only waits NoWinDelay, and the win sound is never
            // started.
            if (winLines.Count == 0)
            {
                return Delay(config.NoWinDelay);
            }

            var data = CreateAnimationAllLinesData(winLines, viewReels);
            var wildAnimation = GetWildsAnimation(winLines, viewReels, config, out var blinkDuration);

            // Because this is a SequenceAction, the win sound starts, then the animations run,
            // then the sound stops.
            var actions = new List<AbstractIntervalAction>();
            actions.Add(Sounds.Play(sounds.GetWinSound()));
            actions.Add(new ParallelAction(wildAnimation, 
                ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data, animationName, blinkDuration, config.BlinkIterations,
                    WildIcons, WildEnumerator, viewReels, wildActivator)));
            actions.Add(Sounds.Stop(sounds.GetWinSound()));

            return new SequenceAction(actions);
        }

        public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels,
            ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            // With one winning line or none, a single empty item is used instead of all-lines
            // data.
            var data = winLines.Count > 1
                ? CreateAnimationAllLinesData(winLines, viewReels)
                : new AnimationLinesData {new AnimationLinesDataItem()};
            // Line index 0 gets its own item, with a yellow bound line around each of its icons.
            // The item is appended last and stays empty when no such line won.
            var line = winLines.FirstOrDefault(l => l.LineIndex == 0);
            var singleData = new AnimationLinesDataItem();
            if (line != null)
            {
                foreach (var iconIndex in line.IconsIndexes)
                {
                    singleData.LinesBatch.Add(new ColoringLine(Color.Yellow, lineModel.GetSymbolBoundLine(iconIndex).Line));
                    // Icon indexes run row by row across the reels: with 5 reels, index 7 is reel
                    // 2, row 1.
                    var reelIndex = iconIndex % reelCount;
                    var rowIndex = iconIndex / reelCount;
                    var index = viewReels[reelIndex][rowIndex];
                    singleData.IconsBatch.Add(new IconIndex(reelIndex, rowIndex, index, true));
                }
            }
            
            data.Add(singleData);
            
            var wildAnimation = GetWildsAnimation(winLines, viewReels, config, out var blinkDuration);
            
            // The start-spin sound is stopped in parallel with the win animations and the line
            // sound.
            return new ParallelAction(Sounds.Stop(sounds.GetStartSpinSound()), 
                new ParallelAction(wildAnimation, 
                ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data, animationName, blinkDuration, config.BlinkIterations,
                    WildIcons, WildEnumerator, viewReels, wildActivator)),
                Sounds.StartLineSound(engine, data, animationName, blinkDuration, config.BlinkIterations, sounds, WildIcons,
                    WildEnumerator, viewReels, wildActivator));
        }

        private AbstractIntervalAction GetWildsAnimation(List<Line> winLines, List<List<int>> viewReels,
            ISpinConfig config, out float blinkDuration)
        {
            var containsWilds = ContainsWilds(winLines, viewReels);
            var action = containsWilds ? _animationBuilder.Build(winLines, viewReels) : new EmptyAction();
            // With wilds, blinkDuration × 2 × BlinkIterations equals the wild action's Duration,
            // so a Duration of 3 with 3 iterations gives 0.5. Without wilds the action is empty
            // and the config's BlinkDuration is kept.
            blinkDuration = containsWilds
                ? action.Duration / 2f / config.BlinkIterations
                : config.BlinkDuration;

            return action;
        }

        /// <summary>
        /// Returns true at the first winning-line icon whose visible id is in _triggeredIcons, and
        /// false when there are no lines.
        /// </summary>
        private bool ContainsWilds(List<Line> winLines, List<List<int>> viewReels)
        {
            foreach (var winLine in winLines)
            {
                foreach (var iconIndex in winLine.IconsIndexes)
                {
                    // Uses the same flat-index decoding as BuildScatterLineAnimation, with
                    // viewReels indexed reel first, then row.
                    var reelIndex = iconIndex % reelCount;
                    var rowIndex = iconIndex / reelCount;

                    if (_triggeredIcons.Contains(viewReels[reelIndex][rowIndex]))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Variant ids map to their base icon before the base lookup, e.g. 15 → 2, 17 → 3, 16 → 1.
        /// Any other id passes through unchanged.
        /// </summary>
        protected override Color GetBoundColor(int index)
        {
            if (RhinoConstants.WILD_ICONS.Contains(index))
            {
                index = RhinoConstants.ORIGIN_WILD_ICON_INDEX;
            }
            else if (RhinoConstants.RHINO_ICONS.Contains(index))
            {
                index = RhinoConstants.ORIGIN_RHINO_ICON_INDEX;
            }
            else if (RhinoConstants.BONUS_ICONS.Contains(index))
            {
                index = RhinoConstants.ORIGIN_BONUS_ICON_INDEX;
            }
            
            return base.GetBoundColor(index);
        }
    }
}
