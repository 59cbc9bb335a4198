/*
 * Builds the action plan for the win-line animation with long-icon data added. The constructor
 * hands the shared engine, line and wild settings to the base class and keeps the long icons in
 * two forms: the descriptor list and a list of their icon indexes. The override puts its three
 * steps in a list: wilds start, then the looping line animation runs alongside the line sound,
 * then wilds stop. Only the line animation receives the long-icon data.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.LongIcons
{
    // класс не отличается от дефолтного, только переопределен метод MakeRegularLineSequenceActions
    public class LongIconsActionPlanBuilder : BaseActionPlanBuilder
    {
        /// <summary>
        /// Icon indexes of long icons, taken once from the list passed to the constructor.
        /// </summary>
        protected readonly List<int> _longsIconsIndexes;
        /// <summary>
        /// Same list instance the caller passed, not a copy, so later changes to that list show up
        /// here.
        /// </summary>
        protected readonly List<IconDescr> _longsIcons;

        /// <summary>
        /// Every argument but longsIcons goes unchanged to the base constructor.
        /// </summary>
        public LongIconsActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<IconDescr> longsIcons)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            // A null list is stored as is, but the projection below would then throw
            // ArgumentNullException.
            _longsIcons = longsIcons;
            // Snapshot taken once: if the caller later changes longsIcons, these indexes no longer
            // match _longsIcons. An empty list gives an empty index list.
            _longsIconsIndexes = longsIcons.Select(icon => icon.IconIndex).ToList();
        }


        /// <summary>
        /// Wild start, then line and sound animations in parallel, then wild stop; the line part
        /// repeats, so the parallel step ends on the sound timing.
        /// </summary>
        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            // A new list on each call, so returned plans share no list.
            var actions = new List<AbstractIntervalAction>();

            // All wild start actions run together as one step.
            actions.Add(new ParallelAction(startWilds));
            // RepeatAction wraps only the line animations; the sound action beside it runs once
            // and is not repeated. The line part reads both blink values from config.
            actions.Add(new ParallelAction(
                new RepeatAction(LongIconsLineAnimations.StartLineAnimations(engine: engine,
                                 renderer: lineRenderer,
                                 animationData: data,
                                 animation: animationName,
                                 blinkDuration: config.BlinkDuration,
                                 blinkIterations: config.BlinkIterations,
                                 wildIcons: WildIcons,
                                 viewReels: viewReels,
                                 wildActivator: wildActivator,
                                 longIndexes: _longsIconsIndexes,
                                 longIcons: _longsIcons)),

                ReelsEngine.BaseGame.ActionPlans.Sounds.StartLineSound(engine: engine,
                                                  data: data,
                                                  animation: animationName,
                                                  blinkDuration: config.BlinkDuration,
                                                  blinkIterations: blinkIterations,
                                                  sounds: sounds,
                                                  wilds: WildIcons,
                                                  wildEnum: base.WildEnumerator,
                                                  viewReels: viewReels,
                                                  wildActivator: wildActivator)
                                  ));
            // All wild stop actions also run together, as the last step.
            actions.Add(new ParallelAction(stopWilds));
            // Always exactly three entries.
            return actions;
        }
    }
}
