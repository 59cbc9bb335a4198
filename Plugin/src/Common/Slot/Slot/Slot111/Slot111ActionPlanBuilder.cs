/*
 * Builds the reel action plans for Slot111 on top of the shared base builder. For each wild on a
 * win line it queues three actions into the start list: the activator's start call, a delayed
 * expansion callback and an extra wild animation. It also queues the matching stop call into the
 * stop list. Anticipated spin stops reuse the Slot94 stop routine and then fade the spin sound,
 * and a random voice action is placed before lines play.
 */
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Slot.Slot94;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ActionPlans = ReelsEngine.BaseGame.ActionPlans;
using Evtero;

namespace Plugin.Common.Slot.Slot.Slot111
{
    internal class Slot111ActionPlanBuilder: BaseActionPlanBuilder
    {
        /// <summary>
        /// The same activator passed to the base, cast to Slot111WildActivator so the delayed
        /// OnExpanded callback can reach it.
        /// </summary>
        private readonly Slot111WildActivator _wildActivator;
        private readonly RandomVoiceComponent _randomVoiceComponent;

        public Slot111ActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, RandomVoiceComponent randomVoiceComponent)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            _wildActivator = wildActivator as Slot111WildActivator;
            _randomVoiceComponent = randomVoiceComponent;
        }

        protected override void InsertWildAnimations(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds,
            List<AbstractIntervalAction> stopWilds, AnimationLinesDataItem item, int closureReel, int wildPosition,
            int wildIndex, int lineIndex)
        {
            // OnExpanded fires only after a delay equal to the wild's animation duration for this
            // reel, position, index and line, so the callback lands once that animation has run
            // its length.
            var wildScatterAction = new SequenceAction(
                ActionPlans.Delay(wildActivator.AnimationDuration(closureReel, wildPosition, wildIndex, lineIndex)),
                new FuncAction(() => { _wildActivator.OnExpanded(closureReel, wildPosition, wildIndex, lineIndex); }));
            startWilds.Add(new FuncAction(() => { wildActivator.Start(closureReel, wildPosition, wildIndex, lineIndex); }));
            startWilds.Add(wildScatterAction);
            startWilds.Add(new FuncAction(() => StartAdditionalWildAnimation(viewReels)));
            stopWilds.Add(new FuncAction(() => wildActivator.Stop(closureReel, wildPosition, wildIndex, lineIndex)));
        }

        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            // The shared anticipation stop comes first and the start-spin sound fades only after
            // it, so the spin sound keeps playing until the reels have stopped.
            return new SequenceAction(new List<AbstractIntervalAction>
            {
                Slot94.CabaretRougeActionPlanBuilder.AnticipationSpinStop(engine, viewReels, config, spinConfig, anticipatorActivator, sounds),
                ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound())
            });
        }

        protected override AbstractIntervalAction BuildAnimationBeforeLinesPlay()
        {
            // Whatever action the random voice component yields becomes the step played before the
            // lines.
            return _randomVoiceComponent.GetRandomVoiceAction();
        }
    }
}
