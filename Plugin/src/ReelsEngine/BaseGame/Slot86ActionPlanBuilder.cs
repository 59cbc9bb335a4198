/*
 * Builds the action sequences a slot game plays around a spin: the start-of-spin plan, the
 * per-win-line icon blink and wild animations, and the matching sound track. StartLineAnimations
 * and StartLineSound walk the same AnimationLinesData batch by batch and derive each batch's
 * length from similar sources. This lets MakeRegularLineSequenceActions run them side by side
 * between the wild start and stop groups that InsertWildAnimations fills. Several overrides test
 * fixed icon ids (2, 14, 16 and the set in IsWild) against the visible reels. The _firstEnter flag
 * links the calls: ContainsReel reports no reels until BuildStartSpinPlan has run once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using Evtero;
using Evtero.Scene;
using ReelsEngine.ReelsSceneObjects;
using Plugin.Common.Slot;
using Plugin.Common.Slot.Slot.Slot86;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Actions;

namespace ReelsEngine.BaseGame
{
	/// <summary>
	/// Extends the base builder with re-spin state read from the supplied slot and with the icon-id
	/// checks below.
	/// </summary>
	internal class Slot86ActionPlanBuilder : BaseActionPlanBuilder
	{
		#region Private Fields

		/// <summary>
		/// Slot whose SlotStateListener decides whether starting a spin fades the start-spin sound
		/// out or plays it as a loop.
		/// </summary>
		private GraphicsSlotGame<BaseReelsGame> _currentSlot =null;
        /// <summary>
        /// Stays true until the first BuildStartSpinPlan call; while true, ContainsReel returns
        /// false for every reel.
        /// </summary>
        private bool _firstEnter = true;

		#endregion Private Fields



		#region Public Constructors

		public Slot86ActionPlanBuilder(ReelEngine engine, ILineModel lineModel,
			IReelsLinesObject lineRenderer, FastString animationName,
			IList<IReelAnimationActivator> anticipatorActivator,
			IReelAnimationActivator wildActivator,
			IReelAnimationActivator featureActivator,
			List<IconDescr> wildIcons,
			IWildEnumerator wildEnumerator,GraphicsSlotGame<BaseReelsGame> currentSlot)
			: base(engine,lineModel,lineRenderer,animationName,
			anticipatorActivator,wildActivator,
			featureActivator,wildIcons,wildEnumerator)
		{
			_currentSlot=currentSlot;
		}

		#endregion Public Constructors



		#region Public Methods

		public override AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config,
			IReelSoundModel sounds, IAnticipationConfig anticipatorConfig)
		{
            // Cleared here so that ContainsReel uses its normal checks from the first spin on.
            _firstEnter=false;

            // During re-spins the start-spin sound is faded and stopped rather than started again
            // as a loop.
            AbstractIntervalAction stopMusicGroup=_currentSlot.SlotStateListener.IsReSpins?
            		ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound())
            		:ActionPlans.Sounds.PlayLooping(sounds.GetStartSpinSound());

            // Wild and anticipator animations and drawn lines from the previous result are removed
            // first, and the reels only begin moving after the sound step.
            return new SequenceAction(
				BuildStopWildPlan(),
				BuildStopAnticipatorAnimations(anticipatorConfig),
				ActionPlans.Line.ClearLines(lineRenderer),
				stopMusicGroup,
				ActionPlans.Spin.SpinStart(engine, config.SpinStartDelay, new Vector2D(0, config.SpinSpeed), config.AccelerationDuration)
			);
		}

		/// <summary>
		/// Returns true when id1 appears on at least one reel and id2 appears on at least one reel;
		/// they need not share a reel or be adjacent. Example: reels [[2,5],[7,14]] with ids 2 and
		/// 14 give true.
		/// </summary>
		bool IsIconsTogether(List<List<int>> viewReels,int id1,int id2)
		{
			bool f1=false;
			bool f2=false;

			for(int j=0;j<viewReels.Count;j++)
			{
				f1|=viewReels[j].Contains(id1);

				f2|=viewReels[j].Contains(id2);
			}

			return f1&f2;
		}

		/// <summary>
		/// Adds nothing unless the activator is a Slot86WildActivator. The start group starts the
		/// wild, optionally mutes its icon sound, waits out the wild's animation, then starts the
		/// extra wild animation; the stop group stops the wild and, if it was muted, sets the
		/// volume back to 1.
		/// </summary>
		protected override void InsertWildAnimations(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds,
			List<AbstractIntervalAction> stopWilds, AnimationLinesDataItem item,
			int closureReel, int wildPosition, int wildIndex, int lineIndex)
		{
			Slot86WildActivator wildAct = wildActivator as Slot86WildActivator;
			if (wildAct == null) return;

			bool withMMB = false;

			// Only wild index 2 is checked, and its icon sound is muted only when icon ids 2 and
			// 14 are both visible.
			if (wildIndex == 2)
			{
				withMMB = IsIconsTogether(viewReels, 2, 14);
			}

			startWilds.Add(new FuncAction(() =>
			                              {
											wildActivator.Start(closureReel, wildPosition, wildIndex, lineIndex);
			                              }));

			if (withMMB)
			{
				startWilds.Add(new FuncAction(() =>
											  {
											  	wildAct.SetIconSoundVolume(closureReel, wildPosition, wildIndex, lineIndex, 0);
											  }));
			}

			// The delay keeps StartAdditionalWildAnimation from running until the wild's own
			// animation has had its full length.
			startWilds.Add(ActionPlans.Delay(wildActivator.AnimationDuration(closureReel, wildPosition, wildIndex, lineIndex)));
			startWilds.Add(new FuncAction(() =>
			                              {
				                              StartAdditionalWildAnimation(viewReels);
			                              }));

			stopWilds.Add(new FuncAction(() =>
			                             {
				                             wildActivator.Stop(closureReel, wildPosition, wildIndex, lineIndex);
			                             }));

			if (withMMB)
			{
				stopWilds.Add(new FuncAction(() =>
											  {
											  	wildAct.SetIconSoundVolume(closureReel, wildPosition, wildIndex, lineIndex, 1);
											  }));
			}
		}

		/// <summary>
		/// Returns three steps to run in order: all wild starts together, then the looped icon
		/// blink alongside the line sounds, then all wild stops together. The sound track is timed
		/// with the blinkIterations argument, while the icon track uses config.BlinkIterations.
		/// </summary>
		protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(
			List<List<int>> viewReels, List<AbstractIntervalAction> startWilds,
			List<AbstractIntervalAction> stopWilds, AnimationLinesData data,
			ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
		{
			var actions = new List<AbstractIntervalAction>();

			AbstractIntervalAction soundAnimation = StartLineSound(engine,
			                                                       data, animationName, config.BlinkDuration,
			                                                       blinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator);

			AbstractIntervalAction iconAnimation = StartLineAnimations(engine,
			                                                           lineRenderer, data, animationName, config.BlinkDuration,
			                                                           config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator);

			actions.Add(new ParallelAction(startWilds));
			// The icon animation is wrapped in RepeatAction, and the sound sequence runs beside it
			// in the same ParallelAction.
			actions.Add(new ParallelAction(new RepeatAction(iconAnimation),soundAnimation));
			actions.Add(new ParallelAction(stopWilds));

			return actions;
		}

		/// <summary>
		/// Turns the batches into one SequenceAction. Batch 0 draws its lines, starts wild cycle
		/// animations on wild reels and blinks. Every later batch stops wilds that left, starts
		/// wilds that arrived, starts the "repeated" animation on non-wild icons, draws and blinks
		/// its lines, then stops those animations and clears the lines. animationData must hold at
		/// least one item, since item 0 is read unguarded. Returns EmptyAction when no step was
		/// added.
		/// </summary>
		public static AbstractIntervalAction StartLineAnimations(ReelEngine engine,
			IReelsLinesObject renderer, AnimationLinesData animationData,
			FastString animation, float blinkDuration, int blinkIterations,
			List<IconDescr> wildIcons,
			IWildEnumerator wildEnumerator,
			List<List<int>> viewReels,
			IReelAnimationActivator wildActivator = null)
		{
			// Length the blink is stretched to through TimedAction; zero means the blink keeps its
			// own length.
			float previousLineDuration = 0;
			AbstractIntervalAction linePlanBlink = ActionPlans.Line.Blink(renderer, blinkDuration, blinkIterations);
			var resultActions = new List<AbstractIntervalAction>();

			// Batch 0 is skipped entirely when it has no lines, though later batches are still
			// processed.
			if (animationData[0].LinesBatch.Count > 0)
			{
				resultActions.Add(ActionPlans.Line.AddLinesToDraw(renderer, animationData[0].LinesBatch));
				if (wildActivator != null && animationData[0].Wilds.Count > 0)
				{
					// The first icon in the batch whose id is listed in wildIcons sets the blink
					// length to that wild's cycle-animation duration.
					IconIndex anyWild = null;
					foreach (IconIndex icon in animationData[0].IconsBatch)
					{
						if (wildIcons.Any(p => p.IconIndex == icon.DrawableIndex))
						{
							anyWild = icon;
							break;
						}
					}

					if (anyWild != null)
                    {
                        previousLineDuration=wildActivator.AnimationDuration(anyWild.Reel, anyWild.Line, anyWild.DrawableIndex,WildActivator.CycleAnimation);
                    }

					// Wrapped in a FuncAction, so wild positions are computed and the animations
					// started when the sequence reaches this step, not at build time.
					resultActions.Add(new FuncAction(() =>
					                                 {
						                                 for (int i = 0; i < animationData[0].Wilds.Count; i++)
						                                 {
							                                 int wild = animationData[0].Wilds[i];
							                                 foreach (IconIndex index in animationData[0].IconsBatch.FindAll(p => p.Reel == wild))
							                                 {
								                                 //for every icon of current animation
								                                 int reelSize = viewReels[index.Reel].Count;
								                                 // Counts how many equal ids run from this row
								                                 // downward on the reel. Example: reel [5,3,3,3,7],
								                                 // row 1, id 3 gives GetRange(1,4) = [3,3,3,7] and a
								                                 // count of 3.
								                                 int iconPosition = viewReels[index.Reel]
									                                 .GetRange(index.Line, reelSize - index.Line)
									                                 .TakeWhile(p => p == index.DrawableIndex)
									                                 .ToList().Count;
								                                 int wildPosition = wildEnumerator.GetIconPosition(index.Line, iconPosition);
								                                 int wildIndex = wildEnumerator.GetIconIndex(index.DrawableIndex, index.Reel, viewReels);
								                                 wildActivator.Start(index.Reel, wildPosition, wildIndex, WildActivator.CycleAnimation);
							                                 }
						                                 }
					                                 }));
				}

				resultActions.Add(previousLineDuration > 0 ? new TimedAction(linePlanBlink, previousLineDuration) : linePlanBlink);
			}

			for (int dataIndex = 1; dataIndex < animationData.Count; dataIndex++)
			{
				// Each batch starts with no length of its own, so it uses the blink's length
				// unless an icon below sets one.
				previousLineDuration = 0;
				// Icons in the previous batch only, and icons in the current batch only.
				var removedIcons = new HashSet<IconIndex>(animationData[dataIndex - 1].IconsBatch);
				var addedIcons  = new HashSet<IconIndex>(animationData[dataIndex].IconsBatch);

				removedIcons.ExceptWith(addedIcons);
				addedIcons.ExceptWith(animationData[dataIndex - 1].IconsBatch);

				// Icons present in both batches fall in neither set, so their wild animation keeps
				// running; leaving wilds are stopped before arriving ones are started.
				foreach (IconIndex wild in removedIcons)
				{
					int iconIndex = wild.DrawableIndex;
					if (wildIcons.Any(p=>p.IconIndex == iconIndex) && wildActivator != null)
					{
						int reel = wild.Reel;
						int line = wild.Line;
						int reelSz = viewReels[reel].Count;
						int iconPosition =
							viewReels[reel]
								.GetRange(line, reelSz - line)
								.TakeWhile(p => p == wild.DrawableIndex)
								.Count();
						int wildIndex = wildEnumerator.GetIconIndex(wild.DrawableIndex, reel, viewReels);
						int wildPosition = wildEnumerator.GetIconPosition(line, iconPosition);
						// When the row above holds the same id, the scan below moves the position
						// to the lowest row at or above this one with that id, while iconPosition
						// keeps the count taken from this row. Example: reel [3,9,3,3], row 3, id
						// 3: rows 3, 2 and 0 match, so row 0 is used.
						int prevIndexPos = line > 0 ? line - 1 : line;
						if (line != prevIndexPos && viewReels[reel][prevIndexPos] == wild.DrawableIndex)
						{
							for (int i = line; i >= 0; i--)
							{
								if (viewReels[reel][i] == wild.DrawableIndex)
								{
									wildPosition = wildEnumerator.GetIconPosition(i, iconPosition);
								}
							}
						}

						resultActions.Add(new FuncAction(() =>
						                                 {
							                                 wildActivator.Stop(reel, wildPosition, wildIndex, WildActivator.CycleAnimation);
						                                 }));
					}
				}

				foreach (IconIndex wild in addedIcons)
				{
					int iconIndex = wild.DrawableIndex;
					if (wildIcons.Any(p=>p.IconIndex == iconIndex) && wildActivator != null)
					{
						int reel = wild.Reel;
						int line = wild.Line;
						int reelSz = viewReels[reel].Count;
						int wildDrawableIndex = wild.DrawableIndex;
						int iconPosition =
							viewReels[reel]
								.GetRange(line, reelSz - line)
								.TakeWhile(p => p == wildDrawableIndex)
								.Count();
						int wildIndex = wildEnumerator.GetIconIndex(wild.DrawableIndex, reel, viewReels);
						int wildPosition = wildEnumerator.GetIconPosition(line, iconPosition);
						// Same position rule as for the removed wilds above.
						int prevIndexPos = line > 0 ? line - 1 : line;
						if (line != prevIndexPos && viewReels[reel][prevIndexPos] == wild.DrawableIndex)
						{
							for (int i = line; i >= 0; i--)
							{
								if (viewReels[reel][i] == wild.DrawableIndex)
								{
									wildPosition = wildEnumerator.GetIconPosition(i, iconPosition);
								}
							}
						}

						resultActions.Add(new FuncAction(() =>
						                                 {
																wildActivator.Start(reel, wildPosition, wildIndex, WildActivator.CycleAnimation);
						                                 },false));
					}
				}

				//Previous animation
				foreach (IconIndex icon in animationData[dataIndex].IconsBatch)
				{
					// Ids in IsWild never get the "repeated" animation or add to the batch length,
					// whether or not wildIcons lists them.
					if  (IsWild(icon.DrawableIndex))
					{
						continue;
					}

					if (icon.IsAnimated)
					{
                        SceneObject sceneIcon = engine.IconModel.Icon(icon.DrawableIndex, true, icon.Reel);
                        AbstractIntervalAction singleAnimation;
						if (sceneIcon != null && sceneIcon.Actions.TryGetValue(animation, out singleAnimation))
						{
							// Keeps the longest named animation among the animated icons. Example:
							// durations 1.2 and 0.8 leave 1.2.
							if (singleAnimation.Duration > previousLineDuration)
							{
								previousLineDuration = singleAnimation.Duration;
							}
						}

						// When the batch has wilds, the length is replaced by the first wild's
						// cycle duration, queried with this icon's reel and the wild's row; later
						// icons can overwrite it again.
						if (animationData[dataIndex].Wilds.Count > 0 && wildActivator != null)
						{
							IconIndex wildIcon = animationData[dataIndex].IconsBatch.FindAll(p => wildIcons.Any(wild => wild.IconIndex == p.DrawableIndex)).FirstOrDefault();
							if (wildIcon != null)
							{
								previousLineDuration = wildActivator.AnimationDuration(icon.Reel, wildIcon.Line, wildIcon.DrawableIndex, WildActivator.CycleAnimation);
							}
						}
						resultActions.Add(ActionPlans.Line.StartAnimationOnIcon(engine, icon.Reel, icon.Line, "repeated"));
					} else if (wildActivator != null)
					{
						previousLineDuration = wildActivator.AnimationDuration(icon.Reel, icon.Line, icon.DrawableIndex, WildActivator.CycleAnimation);
					}
				}

				resultActions.Add(ActionPlans.Line.AddLinesToDraw(renderer, animationData[dataIndex].LinesBatch));

				// The blink is stretched to the batch length when one was found, so the line stays
				// drawn while its icons animate.
				resultActions.Add(previousLineDuration > 0 ? new TimedAction(linePlanBlink, previousLineDuration) : linePlanBlink);

				// These stops mirror the starts above and skip the same IsWild ids; the lines are
				// cleared before the next batch draws its own.
				foreach (IconIndex icon in animationData[dataIndex].IconsBatch)
				{
					if(!IsWild(icon.DrawableIndex))
						resultActions.Add(ActionPlans.Line.StopAnimationOnIcon(engine, icon.Reel, icon.Line, "repeated"));
				}

				resultActions.Add(ActionPlans.Line.ClearLines(renderer));
			}

			return resultActions.Count == 0 ? new EmptyAction() : new SequenceAction(resultActions);
		}

		/// <param name="engine">Engine.</param>
		/// <param name="animationData">Animation data.</param>
		/// <param name="animation">Animation.</param>
		/// <param name="blinkDuration">Blink duration.</param>
		/// <param name="blinkIterations">Blink iterations.</param>
		/// <param name="sounds">Sounds.</param>
		public static AbstractIntervalAction StartLineSound(ReelEngine engine, AnimationLinesData animationData,
			FastString animation, float blinkDuration, int blinkIterations, IReelSoundModel sounds,
			List<IconDescr> wildIcons,
			IWildEnumerator wildEnumerator,
			List<List<int>> viewReels,
			IReelAnimationActivator wildActivator = null)
		{
			// Fallback length for each sound step. Example: blinkDuration 0.25 and blinkIterations
			// 3 give 1.5.
			float defaultLineDuration = blinkDuration * blinkIterations * 2.0f;
			float previousLineDuration = defaultLineDuration;
			var resultActions = new List<AbstractIntervalAction>();
			
			// Batch 0 swaps the start-spin sound for the win sound, held for the blink's length,
			// or for the first wild's cycle duration when the batch has wilds.
			if (animationData[0].LinesBatch.Count != 0)
			{
				previousLineDuration =
					ActionPlans.Line.Blink(null, blinkDuration, blinkIterations).Duration;

				if (wildActivator != null && animationData[0].Wilds.Count > 0)
				{
					IconIndex anyWild = animationData[0].IconsBatch.FindAll(p=>wildIcons.Any(wild=>wild.IconIndex == p.DrawableIndex)).FirstOrDefault();

					if (anyWild != null)
					{
						previousLineDuration=wildActivator.AnimationDuration(anyWild.Reel, anyWild.Line, anyWild.DrawableIndex,WildActivator.CycleAnimation);
					}
				}
				
				resultActions.Add(ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()));
				resultActions.Add(ActionPlans.Sounds.Play(sounds.GetWinSound()));
				// A non-positive length falls back to defaultLineDuration.
				resultActions.Add(ActionPlans.Delay(previousLineDuration > 0
					? previousLineDuration
					: defaultLineDuration) );
				resultActions.Add(ActionPlans.Sounds.Stop(sounds.GetWinSound()));
			}

			for (int dataIndex = 1; dataIndex < animationData.Count; dataIndex++)
			{
				// Later batches take their length from the same sources as StartLineAnimations:
				// the longest named icon animation, replaced by a wild cycle duration when the
				// batch has wilds.
				previousLineDuration = 0;
				int iconSoundIndex = -1;

				foreach (IconIndex icon in animationData[dataIndex].IconsBatch)
				{
					if (IsWild(icon.DrawableIndex))
					{
						continue;
					}

					if (icon.IsAnimated)
					{
						var sceneIcon = engine.IconModel.Icon(icon.DrawableIndex, true, icon.Reel);

						AbstractIntervalAction singleAnimation;
						if (sceneIcon != null && sceneIcon.Actions.TryGetValue(animation, out singleAnimation))
						{
							if (singleAnimation.Duration > previousLineDuration)
							{
								previousLineDuration = singleAnimation.Duration;
							}
						}

						if (animationData[dataIndex].Wilds.Count > 0 && wildActivator != null)
						{
							// Ends holding the id of the last wild icon in the batch; -1 means
							// none was found.
							int drawableWild = -1;
							foreach (IconIndex wild in animationData[dataIndex].IconsBatch.Where(icon1 => wildIcons.Any(wild1 => wild1.IconIndex == icon1.DrawableIndex)))
							{
								drawableWild = wild.DrawableIndex;
							}

							if (drawableWild != -1)
							{
								int wildIndex = wildEnumerator.GetIconIndex(drawableWild, icon.Reel, viewReels);
								previousLineDuration = wildActivator.AnimationDuration(icon.Reel, icon.Line, wildIndex, WildActivator.CycleAnimation);
							}
						}

						// The batch sound comes from the first animated icon that is neither a
						// wildIcons entry nor id 2.
						if (iconSoundIndex == -1
							&& !wildIcons.Any(wildIcon => wildIcon.IconIndex == icon.DrawableIndex) && icon.DrawableIndex != 2)
						{
							iconSoundIndex = icon.DrawableIndex;
						}
					}
				}

				// Falls back to the first icon in the batch; an empty batch leaves -1, which is
				// still passed to GetIconSound.
				if(iconSoundIndex == -1 && animationData[dataIndex].IconsBatch.Count > 0)
					iconSoundIndex = animationData[dataIndex].IconsBatch.First().DrawableIndex;

				var drawableSound = engine.IconModel.GetIconSound(iconSoundIndex);
				
				resultActions.Add(ActionPlans.Sounds.Play(drawableSound));
				resultActions.Add(ActionPlans.Delay(previousLineDuration > 0
					? previousLineDuration
					: defaultLineDuration));
				resultActions.Add(ActionPlans.Sounds.Stop(drawableSound));
			}
			
			return resultActions.Count == 0 ? new EmptyAction() : new SequenceAction(resultActions);
		}


		/// <summary>
		/// Fixed set of five ids treated as wild for icon animation and sound selection, separate
		/// from the configured wildIcons list.
		/// </summary>
		protected static bool IsWild(int id)
		{
			return id == 2 || id == 16 || id == 14 || id == 28 || id == 31;
		}

		public override AbstractIntervalAction BuildAutoSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
		{
			if (!CheckWinLinesEnabled(winLines, viewReels))
			{
				return ActionPlans.Delay(config.NoWinDelay);
			}

			var data = new AnimationLinesData();
			var item1 = new AnimationLinesDataItem();

			foreach (Line line in winLines)
			{
				if (line.LineIndex != 0)
				{
					item1.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
				}
			}

			data.Add(item1);

			var startWilds = new List<AbstractIntervalAction>();
			var stopWilds = new List<AbstractIntervalAction>();
			BuildWildAnimations(viewReels, winLines, data, startWilds, stopWilds, item1);

			return new SequenceAction(MakeSequenceActions(viewReels, startWilds, stopWilds, data,config, sounds, config.BlinkIterations));
		}

		/// <summary>
		/// Returns false for every reel before the first spin plan is built. After that it returns
		/// true when reel index 2 shows id 14 or the given reel shows id 16, and otherwise the base
		/// result. viewReels needs at least three reels.
		/// </summary>
		protected override bool ContainsReel(List<Line> winLines, List<List<int>> viewReels, int reel, List<int> wildIndxes)
		{
			if(_firstEnter)return false;

			if(viewReels[2].Contains(14))
			{
				return true;
			}

            for (int i = 0; i < viewReels[reel].Count; i++)
			{
				if (viewReels[reel][i] == 16)
				{
					return true;
				}
			}

			return base.ContainsReel(winLines, viewReels, reel, wildIndxes);
		}

		/// <summary>
		/// Always the four indexes 0 to 3, whatever the line or line count.
		/// </summary>
		protected override List<int> GetWildIndexes(int lineIndex, int lineCount)
		{
			return Enumerable.Range(0, 4).ToList();
		}

		/// <summary>
		/// Id 14 on reel index 2 enables win-line display regardless of the base check.
		/// </summary>
		protected override bool CheckWinLinesEnabled(List<Line> winLines, List<List<int>> viewReels)
		{
			if(viewReels[2].Contains(14))
			{
				return true;
			}

			return base.CheckWinLinesEnabled(winLines, viewReels);
		}

		#endregion Public Methods
	}
}
