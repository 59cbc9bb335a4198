/*
 * Customises the base action-plan builder for this slot by overriding the plan that stops an
 * anticipated spin, built from the game's own anticipation stop followed by a sound fade.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot105
{
	internal class TexasOilActionPlanBuilder : BaseActionPlanBuilder
	{
		/// <summary>
		/// Every argument passes straight to the base constructor, so the inherited fields used
		/// below come from there.
		/// </summary>
		public TexasOilActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
			: base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
		{
		}

		/// <summary>
		/// The start-spin sound is faded out only after the anticipated reels have stopped.
		/// </summary>
		public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
		{
			// The sequence runs its steps one after another, so the fade waits until the whole
			// anticipation stop plan has finished.
			return new SequenceAction(new List<AbstractIntervalAction>
			{
				TexasOilActionPlans.AnticipationSpinStop(engine, viewReels, config, spinConfig, anticipatorActivator, sounds),
				ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound())
			});
		}
	}
}
