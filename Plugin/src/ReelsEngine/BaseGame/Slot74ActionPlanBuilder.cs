/*
 * Extends the base action plan builder with a princess component, which decides re-spins and a big
 * princess animation, and a line animation component. _firstEnter stays true until the first
 * BuildStartSpinPlan call. While it is true, ContainsReel reports no reels, and the regular line
 * sequence leaves out princess actions. During a re-spin, the start plan is replaced by a fixed
 * sequence that plays the re-spin sound. Each post-spin sequence builder adds the princess
 * actions, and when not re-spinning, it also adds a step that stops the re-spin sound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using Plugin.Common.Slot.Slot.Slot74;

namespace ReelsEngine.BaseGame
{
    class Slot74ActionPlanBuilder : BaseActionPlanBuilder
    {
        private Slot74PrincessComponent _princessComponent;
        private Slot74LineAnimationComponent _lineAnimationComponent;
        /// <summary>
        /// This is cleared by the first start-spin plan and never set back to true.
        /// </summary>
        private bool _firstEnter = true;

        public Slot74ActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName,
            IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator,
            List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, Slot74PrincessComponent princessComponent, Slot74LineAnimationComponent lineAnimationComponent)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            _lineAnimationComponent = lineAnimationComponent;
            _princessComponent = princessComponent;
        }

        public override AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config, IReelSoundModel sounds, IAnticipationConfig anticipatorConfig)
        {
            // The flag is cleared before branching, so both the normal and the re-spin paths mark
            // the first spin as done.
            _firstEnter = false;
            if (!_princessComponent.IsReSpin)
            {
                return base.BuildStartSpinPlan(config, sounds, anticipatorConfig);
            }
            // In a re-spin, the steps run in order: wilds are stopped, anticipator animations are
            // stopped, lines are cleared, the re-spin sound starts, and then the reels spin.
            return new SequenceAction(
                BuildStopWildPlan(),
                BuildStopAnticipatorAnimations(anticipatorConfig),
                ActionPlans.Line.ClearLines(lineRenderer),
                new FuncAction(() => _princessComponent.PlayReSpinSound(), true),
                ActionPlans.Spin.SpinStart(engine, config.SpinStartDelay, new Vector2D(0f, config.SpinSpeed), config.AccelerationDuration));            
        }

        /// <summary>
        /// Only IconsBatch is filled and LinesBatch stays empty. A cell is flagged semi-wild by the
        /// same id and reel-size test the base uses.
        /// </summary>
        protected override AnimationLinesDataItem MakeExcludedLineDataItem(Line winLine, List<List<int>> viewReels, int wildIconIndex = -1)
        {
            AnimationLinesDataItem ret = new AnimationLinesDataItem();

            foreach (var index in winLine.IconsIndexes)
            {
                int reelIndex = index % reelCount;
                int lineItem = index / reelCount;
                int drawableId = viewReels[reelIndex][lineItem];

                int reelSize = viewReels[reelIndex].Count;
                bool isMatches = drawableId == wildIconIndex;
                bool isSemiWild = isMatches && (WildEnumerator.WildSize == reelSize);

                ret.IconsBatch.Add(new IconIndex(reelIndex, lineItem, drawableId, !isSemiWild));
            }
            return ret;
        }

        /// <summary>
        /// The result ignores winLines and wildIndxes: a reel counts if any of its visible ids
        /// equals one of the WildIcons' IconIndex.
        /// </summary>
        protected override bool ContainsReel(List<Line> winLines, List<List<int>> viewReels, int reel, List<int> wildIndxes)
        {
            if (_firstEnter)
            {
                return false;
            }

            foreach (var icon in WildIcons)
            {
                if (viewReels[reel].Exists(item => icon.IconIndex == item))
                {
                    return true;
                }
            }
            return false;
        }

        protected override List<int> GetWildIndexes(int lineIndex, int lineCount)
        {
            // The result is always [0, 1, 2, 3], whatever the line index and count.
            return Enumerable.Range(0, 4).ToList();
        }

        protected override bool CheckWinLinesEnabled(List<Line> winLines, List<List<int>> viewReels)
        {
            // If a wild icon is visible on any reel, win lines are enabled even when the base
            // check would disable them.
            foreach (var icon in WildIcons)
            {
                for (int reel = 0; reel < viewReels.Count; reel++)
                {
                    if (viewReels[reel].Exists(item => icon.IconIndex == item))
                    {
                        return true;
                    }
                }
            }
            return base.CheckWinLinesEnabled(winLines, viewReels);
        }

        protected override List<AbstractIntervalAction> MakeSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            var ret = base.MakeSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, blinkIterations);
            // Both inserts use index 1, so the stop-sound step ends up before the princess step:
            // base[0], stop sound, princess, then the rest of the base list.
            ret.Insert(1, new ParallelAction(MakePrincessActions(viewReels)));
            if (!_princessComponent.IsReSpin)
            {
                ret.Insert(1, new FuncAction(() => _princessComponent.StopReSpinSound(), true));
            }
            return ret;
        }

        protected override List<AbstractIntervalAction> MakeCustomSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            var ret = base.MakeCustomSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, blinkIterations);
            // This follows the same pattern at index 2, so the first two base actions stay first,
            // then come the stop-sound step and the princess step.
            ret.Insert(2, new ParallelAction(MakePrincessActions(viewReels)));
            if (!_princessComponent.IsReSpin)
            {
                ret.Insert(2, new FuncAction(() => _princessComponent.StopReSpinSound(), true));
            }
            return ret;
        }

        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(
            List<List<int>> viewReels, 
            List<AbstractIntervalAction> startWilds, 
            List<AbstractIntervalAction> stopWilds, 
            AnimationLinesData data, 
            ISpinConfig config,
            IReelSoundModel sounds,
            int blinkIterations)
        {
            var ret = new List<AbstractIntervalAction>();
            ret.Add(new ParallelAction(startWilds));
            // The repeated line animation, the line sound and the stop of the re-spin sound start
            // together in one parallel step.
            ret.Add(
                new ParallelAction(
                    new RepeatAction(
                        Slot74ActionPlans.Line.StartLineAnimations(_lineAnimationComponent, engine, lineRenderer, data, animationName, config.BlinkDuration, config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator)
                    ),
                    Slot74ActionPlans.Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration, blinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator),  
                    new FuncAction(() => _princessComponent.StopReSpinSound(), true)                  
                )
            );
            ret.Add(new ParallelAction(stopWilds));
            if (!_firstEnter)
            {
                // Unless this is the first entry, the princess step is placed after the
                // start-wilds step and before the line animation step.
                ret.Insert(1, new ParallelAction(MakePrincessActions(viewReels)));
            }
            return ret;
        }

        /// <summary>
        /// The list is empty when the component is null or the reels need no big princess icon.
        /// Otherwise it starts the animation and adds a delay of its duration, so the enclosing
        /// sequence waits for the animation to finish.
        /// </summary>
        private List<AbstractIntervalAction> MakePrincessActions(List<List<int>> viewReels)
        {
            var ret = new List<AbstractIntervalAction>();
            if (_princessComponent != null && _princessComponent.IsBigPrincessIconNeed(viewReels))
            {
                ret.Add(new FuncAction(() => _princessComponent.RunPrincessAnimation(viewReels), true));
                ret.Add(ActionPlans.Delay(_princessComponent.PrincessAnimationDuration()));
            }
            return ret;
        }
    }
}
