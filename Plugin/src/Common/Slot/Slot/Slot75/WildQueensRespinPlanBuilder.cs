/*
 * Builds timed action sequences for re-spins. The start plan starts bonus anticipation on the
 * bonus reels and plays the popup alongside the bonus symbol animations and glows. It then clears
 * lines, loops the spin sound and starts the re-spin reels. The stop plan fades the sound and
 * stops each reel on its target symbols, starting anticipation on reels showing symbol 0. It then
 * resets both glows and stops anticipation unless three reels show symbol 0.
 */
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot75
{
	internal class WildQueensRespinPlanBuilder
	{
		private const string GlowTemplate = "glow_{0}";

		private readonly ReelEngine _engine;
		private readonly IReelAnimationActivator _respinActivator;
		private readonly IReelAnimationActivator _bonusAnticipator;
		private readonly SceneObject _scene;
		private readonly IReelsLinesObject _lineRenderer;

		public WildQueensRespinPlanBuilder(ReelEngine engine, IReelsLinesObject lineRenderer, IReelAnimationActivator respinActivator, IReelAnimationActivator bonusAnticipator, SceneObject scene)
		{
			_engine = engine;
			_lineRenderer = lineRenderer;
			_respinActivator = respinActivator;
			_bonusAnticipator = bonusAnticipator;
			_scene = scene;
		}

		public AbstractIntervalAction BuildStartRespinPlan(List<int> respinReels, List<int> bonusReels, ISpinConfig config, IReelSoundModel sounds)
		{
			return new SequenceAction(
				new FuncAction(() =>
				{
					foreach (var b in bonusReels)
					{
						_bonusAnticipator.Start(b, 0, 0, 0);
					}
				}, true),
				BuildRespinAnimation(bonusReels),
				Line.ClearLines(_lineRenderer),
				Sounds.PlayLooping(sounds.GetStartSpinSound()),
				BuildStartRespin(respinReels, config.SpinStartDelay, new Vector2D(0, config.SpinSpeed), config.AccelerationDuration));
		}

		public AbstractIntervalAction BuildStopRespinPlan(List<int> respinReels, List<int> bonusReels, int delay, List<List<int>> viewReels, IReelSoundModel sounds)
		{
			return new SequenceAction(
				Sounds.FadeStop(sounds.GetStartSpinSound()),
				BuildStopRespin(respinReels, delay, viewReels),
				new FuncAction(() =>
				{
					// Indices 0 and 1 match the two glow objects that BuildBonusIconsAction can
					// show.
					for (var index = 0; index < 2; index++)
					{
						_scene.FindById<SceneObject>(string.Format(GlowTemplate, index)).PostStateMachineEvent("default");
					}

					// This counts reels that contain symbol 0, not symbols. With exactly three
					// such reels, anticipation is left running.
					if (viewReels.Count(r => r.Contains(0)) == 3)
					{
						return;
					}

					foreach (var b in bonusReels)
					{
						_bonusAnticipator.Stop(b, 0, 0, 0);
					}
				}, true));
		}

		public AbstractIntervalAction BuildStartRespin(List<int> respinReels, int delay, Vector2D velocity, int acceleration)
		{
			return RespinReelAction(respinReels, delay, reel => _engine.Start(reel, velocity, acceleration));
		}

		public AbstractIntervalAction BuildStopRespin(List<int> respinReels, int delay, List<List<int>> viewReels)
		{
			return new SequenceAction(
				RespinReelAction(respinReels, delay, reel =>
					{
						// viewReels is indexed by reel number, so it needs an entry for every reel
						// in respinReels.
						_engine.Stop(reel, viewReels[reel]);

						if (viewReels[reel].Contains(0))
						{
							_bonusAnticipator.Start(reel, 0, 0, 0);
						}
					})
				);
		}

		private AbstractIntervalAction BuildRespinAnimation(List<int> reels)
		{
			return new SequenceAction(
				new FuncAction(() => _respinActivator.Start(0, 0, 0, 0), true),
				BuildBonusIconsAction(reels),
				new ParallelAction(
					new EmptyAction().WithDuration(_respinActivator.AnimationDuration(0, 0, 0, 0)),
					new EmptyAction().WithDuration(_engine.IconModel.Icon(0, true, 0).Actions[string.Empty].Duration)),
				new FuncAction(() => _respinActivator.Stop(0, 0, 0, 0), true)
				);
		}

		private AbstractIntervalAction BuildBonusIconsAction(List<int> reels)
		{
			// Distinct id-0 icons come from the engine; at most the first two are used, one per
			// glow object. Item1 is the reel, Item2 the icon position and Item3 the offset added
			// to the holder position.
			var iconsData = WildQueensHelper.GetAllIconsById(_engine, 0).Distinct().ToList();
			var actions = new List<AbstractIntervalAction>();
			var holder = _scene.FindById<SceneObject>("icons_holder");
			for (int i = 0; i < 2; i++)
			{
				if (i >= iconsData.Count)
				{
					continue;
				}

				var icon = iconsData[i];
				// Icons on reels outside the bonus list get neither animation nor glow.
				if (!reels.Contains(icon.Item1))
				{
					continue;
				}

				actions.Add(Line.StartAnimationOnIcon(_engine, icon.Item1, icon.Item2, string.Empty));

				// The index is copied so each closure formats its own glow id instead of the loop
				// variable's final value.
				var temp = i;
				actions.Add(new FuncAction(() =>
				{
					var symbol = _scene.FindById<SceneObject>(string.Format(GlowTemplate, temp));
					symbol.Model.Position = icon.Item3 + holder.Model.Position;
					symbol.PostStateMachineEvent("show");
				}, true));
			}

			return new ParallelAction(actions);
		}

		/// <summary>
		/// Builds one discrete action per reel from the delay and the reel index, whose value
		/// change calls the action with that reel. The actions run in sequence, so reels are
		/// handled one after another in list order.
		/// </summary>
		private static AbstractIntervalAction RespinReelAction(IEnumerable<int> indexes, int delay, System.Action<int> action)
		{
			var actions = new List<AbstractIntervalAction>();
			foreach (var c in indexes)
			{
				var sa = new DiscreteAction<int>().WithParameters(delay, c);
				sa.ValueChange += action;
				actions.Add(sa);
			}

			return new SequenceAction(actions);
		}
	}
}
