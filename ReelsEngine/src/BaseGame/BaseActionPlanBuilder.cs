/*
 * Builds the action plans for one reel game's spins and win presentations out of sequence,
 * parallel and repeat actions. A spin starts by stopping leftover wild and anticipation animations
 * and clearing the lines. At the stop, the icons already showing on the earlier reels decide
 * between a regular stop and an anticipated one. A win presentation first builds an
 * AnimationLinesData: an item with every pay line, then one item per line or one item for the
 * scatter and bonus cells. Wild start and stop actions are placed around the line animation. The
 * fields are set once in the constructor, and the virtual methods are the hooks that a game
 * overrides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Graphics;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ReelsEngine.BaseGame
{
    /// <summary>
    /// Builds the plans the reel game plays: starting and stopping the reels and presenting the
    /// wins of a response. A win line's IconsIndexes count cells row by row (index = row *
    /// ReelCount + reel); LineIndex 0 is the scatter or bonus line, pay lines count from 1.
    /// </summary>
    public class BaseActionPlanBuilder : AbstractActionPlanBuilder
    {
        #region Fields

        protected readonly ReelEngine engine;
        protected readonly ILineModel lineModel;
        protected readonly IReelsLinesObject lineRenderer;
        protected readonly FastString animationName;
        /// <summary>
        /// One activator for each anticipation, used at the same index k as AnticipationIcons,
        /// AnticipationReels and MinIconsForWin.
        /// </summary>
        protected readonly IList<IReelAnimationActivator> anticipatorActivator;
        /// <summary>
        /// When this or WildEnumerator is null, no wild animations are built.
        /// </summary>
        protected readonly IReelAnimationActivator wildActivator;
        protected readonly IReelAnimationActivator featureActivator;
        /// <summary>
        /// Turns a cell index back into a position: with 5 reels, index 7 is reel 7 % 5 = 2 and row
        /// 7 / 5 = 1.
        /// </summary>
        protected readonly int reelCount;
        protected readonly PolylineExcluder lineExcluder = new PolylineExcluder();

        #endregion

        public BaseActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName,
            IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator,
            List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
        {
            this.engine = engine;
            this.lineModel = lineModel;
            this.lineRenderer = lineRenderer;
            this.animationName = animationName;
            this.anticipatorActivator = anticipatorActivator;
            this.wildActivator = wildActivator;
            this.featureActivator = featureActivator;
            WildIcons = wildIcons;
            WildEnumerator = wildEnumerator;
            // Read once here, so a reel count changed in the engine's config later is not picked
            // up.
            reelCount = engine.ReelConfig.ReelCount;
        }

        public List<IconDescr> WildIcons { get; private set; }

        public IWildEnumerator WildEnumerator { get; private set; }

        #region Spin

        public virtual AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config, IReelSoundModel sounds, IAnticipationConfig anticipatorConfig)
        {
            // Leftover wild and anticipation animations are stopped and the old lines cleared
            // before the reels move. The looping spin sound starts just before the spin itself.
            return new SequenceAction(
                BuildStopWildPlan(),
                BuildStopAnticipatorAnimations(anticipatorConfig),
                ActionPlans.Line.ClearLines(lineRenderer),
                ActionPlans.Sounds.PlayLooping(sounds.GetStartSpinSound()),
                ActionPlans.Spin.SpinStart(engine, config.SpinStartDelay, new Vector2D(0, config.SpinSpeed), config.AccelerationDuration));
        }

        /// <summary>
        /// Anticipates when some anticipation can still be completed by the reels stopping last.
        /// </summary>
        public virtual AbstractIntervalAction CheckAnticipationsBehavior(List<List<int>> viewReels, IAnticipationConfig anticipationConfig, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            // All three must be present; otherwise the reels always stop the regular way.
            if (spinConfig.UseAnticipation && anticipationConfig != null && anticipatorActivator != null)
            {
                for (int k = 0; k < anticipationConfig.AnticipationIcons.Length; k++)
                {
                    var reels = anticipationConfig.AnticipationReels[k];
                    // Counts anticipation icon k on every listed reel except the last one,
                    // skipping reels outside the view. For example, with reels {0, 2, 4} and the
                    // icon once on reel 0 and once on reel 2, the count is 2.
                    var count = reels.Take(reels.Length - 1)
                        .Where(reel => reel < viewReels.Count)
                        .Sum(reel => viewReels[reel].Count(icon => icon == anticipationConfig.AnticipationIcons[k]));
                    // A win is anticipated when one more icon, on the last listed reel, would
                    // reach the minimum: a count of 2 with a minimum of 3 gives 2 + 1 >= 3. A
                    // count of 0 never anticipates. The first anticipation that qualifies decides
                    // the stop.
                    if (count > 0 && count + 1 >= anticipationConfig.MinIconsForWin[k])
                    {
                        return BuildStopAnticipatedSpinPlan(viewReels, anticipationConfig, spinConfig, sounds);
                    }
                }
            }
            return BuildStopRegularSpinPlan(viewReels, spinConfig, sounds);
        }

        public virtual AbstractIntervalAction BuildStopRegularSpinPlan(List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            // Both stop plans fade out the spin sound only after the reels have stopped.
            return new SequenceAction(
                ActionPlans.Spin.RegularSpinStop(engine, config.SpinStopDelay, viewReels, sounds),
                ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound()));
        }

        public virtual AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            return new SequenceAction(
                ActionPlans.Spin.AnticipationSpinStop(engine, viewReels, config, spinConfig, anticipatorActivator, sounds),
                ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound()));
        }

        protected AbstractIntervalAction BuildStopWildPlan()
        {
            // The call sits inside an action, so the animations stop when the plan reaches this
            // step, not when the plan is built.
            return new FuncAction(() => engine.StopAllAnimations());
        }

        protected AbstractIntervalAction BuildStopAnticipatorAnimations(IAnticipationConfig config)
        {
            return new FuncAction(() =>
            {
                // The null checks run when the action plays, so a plan built without a config or
                // activators does nothing at this step.
                if (config == null || anticipatorActivator == null)
                {
                    return;
                }
                // Anticipation icons beyond the number of activators are skipped. Each listed reel
                // of anticipation k is stopped with a position of -1.
                for (int k = 0; k < config.AnticipationIcons.Length && k < anticipatorActivator.Count; k++)
                {
                    foreach (var reel in config.AnticipationReels[k])
                    {
                        anticipatorActivator[k].Stop(reel, k, -1, config.AnticipationIcons[k]);
                    }
                }
            });
        }

        #endregion

        #region Wins

        /// <summary>
        /// All pay lines together, then each line with its icons, over and over; the sounds play
        /// once alongside.
        /// </summary>
        public virtual AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            // A win of only the scatter or bonus line (LineIndex 0) gets no presentation here.
            if (!CheckWinLinesEnabled(winLines, viewReels))
            {
                return new EmptyAction();
            }
            // This hook runs at once, while the plan is being built, and not when the plan plays.
            StartAdditionalWildAnimation(viewReels);
            var data = MakeLinesData(winLines, viewReels);
            var startWilds = new List<AbstractIntervalAction>();
            var stopWilds = new List<AbstractIntervalAction>();
            // The wild actions are built from the Wilds of every item in data; data[0] is only
            // passed on as the item.
            BuildWildAnimations(viewReels, winLines, data, startWilds, stopWilds, data[0]);
            // The hook's action plays first. After it, the repeating line cycle runs in parallel
            // with the sound action, which gets the same data and blink settings.
            return new SequenceAction(
                BuildAnimationBeforeLinesPlay(),
                new ParallelAction(
                    new RepeatAction(new SequenceAction(MakeRegularLineSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, config.BlinkIterations))),
                    ActionPlans.Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration, config.BlinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)));
        }

        public virtual AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            // Free spins blink as many times as the config says.
            return BuildShortLineAnimation(winLines, viewReels, config, sounds, config.BlinkIterations);
        }

        /// <summary>
        /// Auto spins blink once, so the next spin comes soon.
        /// </summary>
        public virtual AbstractIntervalAction BuildAutoSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            return BuildShortLineAnimation(winLines, viewReels, config, sounds, 1);
        }

        public virtual AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            // Scatter and bonus wins share one presentation, and the anticipation config is not
            // used by it.
            return BuildSpecialLineAnimation(winLines, viewReels, config, sounds);
        }

        public virtual AbstractIntervalAction BuildBonusLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            return BuildSpecialLineAnimation(winLines, viewReels, config, sounds);
        }

        private AbstractIntervalAction BuildShortLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            if (!CheckWinLinesEnabled(winLines, viewReels))
            {
                // With no pay line won, the plan is only a delay of NoWinDelay.
                return ActionPlans.Delay(config.NoWinDelay);
            }
            // Only the item with every line together: there are no per-line steps and no wild
            // actions. The win sound plays for the animation and is stopped after it.
            var data = new AnimationLinesData { MakeAllLinesItem(winLines) };
            return new SequenceAction(
                ActionPlans.Sounds.Play(sounds.GetWinSound()),
                ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration, blinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
                ActionPlans.Sounds.Stop(sounds.GetWinSound()));
        }

        /// <summary>
        /// The pay lines, then the scatter or bonus icons outlined, once.
        /// </summary>
        private AbstractIntervalAction BuildSpecialLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            // Pay lines are not checked here, so a win of only scatter or bonus icons gives a
            // first item with no lines.
            var data = new AnimationLinesData { MakeAllLinesItem(winLines) };
            var special = new AnimationLinesDataItem();
            foreach (var line in winLines.Where(line => line.LineIndex == 0 && line.IconsIndexes != null))
            {
                foreach (var index in line.IconsIndexes)
                {
                    // The cell index is decoded row by row: with 5 reels, index 12 is reel 2, row
                    // 2. viewReels is indexed by reel first, then by row.
                    int reel = index % reelCount;
                    int row = index / reelCount;
                    special.LinesBatch.Add(GetBoundParams(false, reel, index, viewReels[reel][row]).Item1);
                    special.IconsBatch.Add(new IconIndex(reel, row, viewReels[reel][row]));
                }
            }
            // The scatter and bonus outlines become the second step, after all the pay lines.
            data.Add(special);
            var startWilds = new List<AbstractIntervalAction>();
            var stopWilds = new List<AbstractIntervalAction>();
            // Neither item lists any Wilds, so in this class both wild lists stay empty; wild
            // actions here can only come from an override.
            BuildWildAnimations(viewReels, winLines, data, startWilds, stopWilds, special);
            return new SequenceAction(MakeScatterSequenceActions(viewReels, config, sounds, startWilds, stopWilds, data));
        }

        /// <summary>
        /// The wilds start, the lines and their sounds play together, the wilds stop.
        /// </summary>
        protected virtual List<AbstractIntervalAction> MakeScatterSequenceActions(List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data)
        {
            // Copied so that the caller's startWilds list is not changed.
            var actions = new List<AbstractIntervalAction>(startWilds);
            actions.Add(new ParallelAction(
                ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration, config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
                ActionPlans.Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration, config.BlinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)));
            actions.AddRange(stopWilds);
            return actions;
        }

        private AnimationLinesData MakeLinesData(List<Line> winLines, List<List<int>> viewReels)
        {
            var data = new AnimationLinesData { MakeAllLinesItem(winLines) };
            // One step per pay line follows the all-lines step. Passing -1 leaves out only icons
            // whose id is -1.
            foreach (var line in winLines.Where(line => line.LineIndex != 0))
            {
                data.Add(MakeExcludedLineDataItem(line, viewReels, -1));
            }
            return data;
        }

        private AnimationLinesDataItem MakeAllLinesItem(List<Line> winLines)
        {
            var item = new AnimationLinesDataItem();
            foreach (var line in winLines.Where(line => line.LineIndex != 0))
            {
                item.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
            }
            return item;
        }

        /// <summary>
        /// One win line with its icons; icons showing wildIconIndex are not animated, and the reels
        /// of wild icons are listed in Wilds.
        /// </summary>
        protected virtual AnimationLinesDataItem MakeExcludedLineDataItem(Line winLine, List<List<int>> viewReels, int wildIconIndex)
        {
            var item = new AnimationLinesDataItem();
            item.LinesBatch.Add(lineModel.GetLine(winLine.LineIndex - 1));
            // Only pay lines come here, and each must carry IconsIndexes; unlike the scatter path,
            // a null list is not skipped.
            foreach (var index in winLine.IconsIndexes)
            {
                int reel = index % reelCount;
                int row = index / reelCount;
                int icon = viewReels[reel][row];
                item.IconsBatch.Add(new IconIndex(reel, row, icon, icon != wildIconIndex));
                // A reel is listed once, however many wilds of the line sit on it.
                if (IsWild(icon) && !item.Wilds.Contains(reel))
                {
                    item.Wilds.Add(reel);
                }
            }
            return item;
        }

        /// <summary>
        /// The steps of one repeat of the regular presentation. Overriding this changes only that
        /// presentation, not the short or special ones.
        /// </summary>
        protected virtual List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            return MakeSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, blinkIterations);
        }

        protected virtual List<AbstractIntervalAction> MakeCustomSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            return MakeSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, blinkIterations);
        }

        /// <summary>
        /// The wilds start, the lines play, the wilds stop.
        /// </summary>
        protected virtual List<AbstractIntervalAction> MakeSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            // Copied so that the caller's startWilds list is not changed.
            var actions = new List<AbstractIntervalAction>(startWilds);
            actions.Add(ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration, blinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator));
            actions.AddRange(stopWilds);
            return actions;
        }

        /// <summary>
        /// Plays the wild cycle of each wild on the reels the item lists, for the whole
        /// presentation.
        /// </summary>
        protected virtual void BuildWildAnimations(List<List<int>> viewReels, List<Line> winLines, AnimationLinesData data, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesDataItem item)
        {
            if (wildActivator == null || WildEnumerator == null)
            {
                return;
            }
            // Each reel is taken once, even when several items list it.
            var wildReels = data.SelectMany(p => p.Wilds).Distinct();
            foreach (var reel in wildReels)
            {
                var rows = viewReels[reel];
                for (int row = 0; row < rows.Count; row++)
                {
                    // A run of equal wild icons gets a single animation from its top row. For
                    // example, on a reel [5, 2, 2, 7] with 2 wild, row 1 starts the run and row 2
                    // is skipped.
                    if (!IsWild(rows[row]) || (row > 0 && rows[row - 1] == rows[row]))
                    {
                        continue;
                    }
                    // The length of the run of identical icons starting at this row: 2 in the
                    // example above.
                    int wildCount = rows.Skip(row).TakeWhile(icon => icon == rows[row]).Count();
                    // The enumerator maps the run's top row and length to a position, and the
                    // icon, reel and view to an animation index. The row is passed on as
                    // lineIndex.
                    InsertWildAnimations(viewReels, startWilds, stopWilds, item, reel,
                        WildEnumerator.GetIconPosition(row, wildCount), WildEnumerator.GetIconIndex(rows[row], reel, viewReels), row);
                }
            }
        }

        protected virtual void InsertWildAnimations(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesDataItem item, int closureReel, int wildPosition, int wildIndex, int lineIndex)
        {
            // Start and stop get the same reel, position and index, so each stop ends the cycle
            // its start began.
            startWilds.Add(new FuncAction(() => wildActivator.Start(closureReel, wildPosition, wildIndex, WildActivator.CycleAnimation)));
            stopWilds.Add(new FuncAction(() => wildActivator.Stop(closureReel, wildPosition, wildIndex, WildActivator.CycleAnimation)));
        }

        /// <summary>
        /// For games whose wilds play on their own before the lines; none here.
        /// </summary>
        protected virtual void StartAdditionalWildAnimation(List<List<int>> viewReels)
        {
        }

        protected virtual AbstractIntervalAction BuildAnimationBeforeLinesPlay()
        {
            return new EmptyAction();
        }

        /// <summary>
        /// Whether any pay line won.
        /// </summary>
        protected virtual bool CheckWinLinesEnabled(List<Line> winLines, List<List<int>> viewReels)
        {
            // A null list counts as no win, and so does a list holding only the scatter or bonus
            // line.
            return winLines != null && winLines.Any(line => line.LineIndex != 0);
        }

        /// <summary>
        /// Whether a win line has an icon on the reel, counting only the icons listed when a list
        /// is given.
        /// </summary>
        protected virtual bool ContainsReel(List<Line> winLines, List<List<int>> viewReels, int reel, List<int> wildIndxes)
        {
            // With 5 reels, index 8 is reel 3, and its icon is viewReels[3][1].
            return winLines.Any(line => line.IconsIndexes.Any(index =>
                index % reelCount == reel && (wildIndxes == null || wildIndxes.Contains(viewReels[reel][index / reelCount]))));
        }

        /// <summary>
        /// The lines a wild of the line covers: the whole reel.
        /// </summary>
        protected virtual List<int> GetWildIndexes(int lineIndex, int lineCount)
        {
            return Enumerable.Range(0, lineCount).ToList();
        }

        /// <summary>
        /// The outline of the cell (index = row * ReelCount + reel) and its shape.
        /// </summary>
        protected virtual Tuple<ColoringLine, PolylineData> GetBoundParams(bool isWildFulSize, int reelIndex, int icon, int drawId)
        {
            // This version finds the outline from the cell index alone.
            return Tuple.Create(new ColoringLine(lineModel.GetSymbolBoundLine(icon)), lineModel.GetSymbolBoundLineData(icon));
        }

        protected AbstractIntervalAction Delay(float duration)
        {
            return ActionPlans.Delay(duration);
        }

        private bool IsWild(int icon)
        {
            // With no wild list, no icon counts as wild, so no item lists any Wilds.
            return WildIcons != null && WildIcons.Any(wild => wild.IconIndex == icon);
        }

        #endregion
    }
}
