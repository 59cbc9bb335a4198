/*
 * Builds the timed action sequences that stop the reels after an anticipated spin, and that start
 * and stop the respinned reels during respins. Each plan is a flat list of actions run as one
 * SequenceAction. Discrete wraps a callback in a delayed DiscreteAction so that reels start or
 * stop one after another. The respin builders take a stickedMap indexed like RespinnedReels, and
 * only reels not marked in it are started or stopped. The start plan runs next to an open-ended
 * wait that ends once every unsticked reel has raised ReelAccelerated.
 */
using System;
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

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodActionPlanBuilder : BaseActionPlanBuilder
	{
		private readonly RobinHoodRespinsAnticipationActivator _anticipationActivator;
		private readonly RobinHoodReelParams _parameters;

		public RobinHoodActionPlanBuilder(
			ReelEngine engine,
			ILineModel lineModel,
			IReelsLinesObject lineRenderer,
			FastString animationName,
			IList<IReelAnimationActivator> anticipatorActivator,
			IReelAnimationActivator wildActivator,
			IReelAnimationActivator featureActivator,
			List<IconDescr> wildIcons,
			IWildEnumerator wildEnumerator,
			RobinHoodRespinsAnticipationActivator anticipationActivator,
			RobinHoodReelParams parameters) : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
		{
			_anticipationActivator = anticipationActivator;
			_parameters = parameters;
		}

		public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels,
			IAnticipationConfig anticipationConfig, ISpinConfig spinConfig, IReelSoundModel sounds)
		{
			var plan = new List<AbstractIntervalAction>(engine.ReelConfig.ReelCount);
			var isAnticipate = true;
			for (int i = 0; i < engine.ReelConfig.ReelCount; i++)
			{
				int reel = i;
				// On the last reel, when two wild reels mode is off and IsRespin finds the two
				// reels before it filled only with the character or the wild, the reel is sped up
				// with the respin anticipation before its stop is queued.
				if (i == engine.ReelConfig.ReelCount - 1 && !_parameters.With2WildReels && IsRespin(viewReels, _parameters))
				{
					plan.Add(
						Discrete(
							anticipationConfig.ContinueDurationAnticipating,
							() =>
							{
								_anticipationActivator.Start(reel);
								engine.ChangeVelocity(reel, new Vector2D(0,anticipationConfig.AnticipatedSpinSpeed), anticipationConfig.AcceleratedDuration);
								sounds.GetReelAccelerationSound().Play();
							}));
				}
				plan.Add(
					Discrete(
						spinConfig.SpinStopDelay,
						() => engine.Stop(reel, viewReels[reel])));
				plan.Add(BuildStopAnticipatorAnimations(anticipationConfig));
				// The assignment is inside the condition, so isAnticipate stays true only while
				// every reel so far contains the value 1. Once one reel lacks it, that reel and
				// every later reel take the plain stop sound and the acceleration sound is
				// stopped.
				if (isAnticipate = viewReels[i].Contains(1) && isAnticipate)
				{
					plan.Add(Sounds.Play(sounds.GetAnticipatorSound(reel, 0)));
					plan.Add(Sounds.Play(sounds.GetReelAccelerationSound()));
					plan.Add(new FuncAction(() => anticipatorActivator[0].Start(reel, 0, 0, 0)));
				}
				else
				{
					plan.Add(Sounds.Play(sounds.GetStopReelSound()));
					plan.Add(Sounds.Stop(sounds.GetReelAccelerationSound()));
				}
			}
			// The anticipation effects and sounds end only after the whole slot has stopped, not
			// after the last stop was queued.
			plan.Add(Spin.WaitForSlotStop(engine));
			plan.Add(new FuncAction(() => _anticipationActivator.StopAll()));
			plan.Add(Sounds.Stop(sounds.GetReelAccelerationSound()));
			plan.Add(Sounds.FadeStop(sounds.GetStartSpinSound()));
			return new SequenceAction(plan);
		}

		public AbstractIntervalAction BuildStopRespinPlan(bool[] stickedMap, int respin, List<List<int>> viewReels, List<Line> winLines,
			IAnticipationConfig anticipationConfig, ISpinConfig spinConfig, IReelSoundModel sounds)
		{
			var plan = new List<AbstractIntervalAction>();
			var isAnticipate = true;
			for (int i = 0; i < _parameters.RespinnedReels.Count; i++)
			{
				if (!stickedMap[i])
				{
					var reel = i;
					// The check runs before isAnticipate is updated for this reel, so the first
					// unsticked reel is always anticipated. On respin 0, later reels are
					// anticipated only while every earlier unsticked reel showed the character or
					// the wild. On any later respin, every unsticked reel is anticipated.
					if (respin > 0 || isAnticipate)
					{
						plan.Add(
							Discrete(
								anticipationConfig.ContinueDurationAnticipating,
								() =>
								{
									_anticipationActivator.Start(reel);
									engine.ChangeVelocity(reel, new Vector2D(0,anticipationConfig.AnticipatedSpinSpeed), anticipationConfig.AcceleratedDuration);
									sounds.GetReelAccelerationSound().Play();
								}));
					}
					isAnticipate = isAnticipate && (viewReels[reel].Contains(_parameters.Character) || viewReels[reel].Contains(_parameters.WildId));
					plan.Add(
						Discrete(
							spinConfig.SpinStopDelay,
							() => engine.Stop(reel, viewReels[reel])));
					// Each reel must fully stop before the next reel's actions run, so respinned
					// reels stop strictly one at a time.
					plan.Add(Spin.WaitForStopReel(engine, reel));
					plan.Add(Sounds.Stop(sounds.GetReelAccelerationSound()));
					plan.Add(Sounds.Play(sounds.GetStopReelSound()));
					plan.Add(new FuncAction(() => _anticipationActivator.StopAll()));
				}
			}
			return new SequenceAction(plan);
		}

		public AbstractIntervalAction BuildStartRespinPlan(bool[] stickedMap, ISpinConfig spinConfig, IReelSoundModel sounds)
		{
			var plan = new List<AbstractIntervalAction>(engine.ReelConfig.ReelCount);
			// Bit i set means respinned reel i must still report acceleration. For example, with 4
			// respinned reels the mask starts at 0b1111, and a sticked reel 1 clears it to 0b1101.
			var reelAccelerateMask = (1 << _parameters.RespinnedReels.Count) - 1;
			for (int i = 0, r = 0; i < _parameters.RespinnedReels.Count; i++)
			{
				if (stickedMap[i])
				{
					reelAccelerateMask &= ~(1 << i);
				}
				else
				{
					var reel = i;
					// Only the first unsticked reel triggers the anticipation effect and the
					// acceleration sound.
					if (r++ == 0)
					{
						plan.Add(new FuncAction(() => {
							_anticipationActivator.Start(reel);
							sounds.GetReelAccelerationSound().Play();
						}));
					}
					plan.Add(Discrete(spinConfig.SpinStartDelay, () => engine.Start(reel, new Vector2D(0,spinConfig.SpinSpeed),
						spinConfig.AccelerationDuration)));
				}
			}
			// A wait with negative infinite duration that ends only through wait.End(). That call
			// comes from the handler once the mask reaches zero, and the handler then unsubscribes
			// itself.
			var wait = new EmptyAction().WithDuration(float.NegativeInfinity);
			Action<int> accelerated = null;
			accelerated = reel =>
			{
				reelAccelerateMask &= ~(1 << reel);
				if (reelAccelerateMask == 0)
				{
					wait.End();
					engine.ReelAccelerated -= accelerated;
				}
			};
			engine.ReelAccelerated += accelerated;
			return new ParallelAction(new SequenceAction(plan), wait);
		}

		private static bool IsRespin(List<List<int>> viewReels, RobinHoodReelParams parameters)
		{
			// Counts from the end: the second-to-last and third-to-last reels must each contain
			// only the character or the wild.
			return viewReels[viewReels.Count - 2].All(x => x == parameters.Character || x == parameters.WildId)
				&& viewReels[viewReels.Count - 3].All(x => x == parameters.Character || x == parameters.WildId);
		}

		private static AbstractIntervalAction Discrete(int delay, Action action)
		{
			// The callback runs from the ValueChange event of a DiscreteAction set up with the
			// given delay, which lets a plain callback take a timed slot in a sequence plan.
			var discrete = new DiscreteAction<int>().WithParameters(delay, 0);
			discrete.ValueChange += i => action.Invoke();
			return discrete;
		}
	}
}
