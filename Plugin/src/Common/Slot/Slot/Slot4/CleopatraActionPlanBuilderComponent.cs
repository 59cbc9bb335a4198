/*
 * Installs a Cleopatra-specific action plan builder into the machine environment and changes how a
 * regular winning-line presentation is built. During environment processing, the component
 * collects the reel engine, line model, line renderer, animation name and activators from the
 * environment. It adds the wild icons and wild enumerator from its graphics parameters and passes
 * all of them to the builder. The builder keeps the base behaviour except for the regular line
 * sequence, which it returns as three steps: start wilds, line animation alongside line sound,
 * then stop wilds.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;


namespace Plugin.Common.Slot.Slot.Slot4
{
	internal class CleopatraActionPlanBuilderComponent : BaseActionPlanBuilderComponent
	{
		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			var planBuilder = new CleopatraActionPlanBuilder(environment.ReelEngine, environment.LineModel,
				environment.LineRenderObject,
				environment.AnimationName, environment.AnticipatorActivator, environment.WildActivator, environment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator);
			// Assigning AbstractActionPlanBuilder replaces any builder already set on the
			// environment.
			environment.AbstractActionPlanBuilder = planBuilder;
		}

		
	}

	class CleopatraActionPlanBuilder : BaseActionPlanBuilder
	{
		public CleopatraActionPlanBuilder(ReelEngine engine, ILineModel lineModel,
			IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator,
			IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
			: base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
		{
		}

		/// <summary>
		/// Wilds start first; then line blinks repeat while the line sound plays; wilds stop after
		/// both finish.
		/// </summary>
		protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
		{
			var actionList = new List<AbstractIntervalAction>();
			actionList.Add(new ParallelAction(startWilds));
			// The line animation takes its count from config.BlinkIterations, while the sound
			// takes the blinkIterations argument; both use config.BlinkDuration.
			actionList.Add(new ParallelAction(new AbstractIntervalAction[] {
				new RepeatAction(ReelsEngine.BaseGame.ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data, animationName,
					config.BlinkDuration, config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator)),
				CleopatraActionPlans.StartLineSound(engine, data, animationName, config.BlinkDuration, blinkIterations,
					sounds, WildIcons, WildEnumerator, viewReels, wildActivator)
				}));
			actionList.Add(new ParallelAction(stopWilds));
			// The steps go back as a list, and each step wraps its own actions in a
			// ParallelAction.
			return actionList;
		}

	}

}
