/*
 * Turns winning lines into timed animation and sound actions for a slot whose line model draws
 * symbol bounds rather than win lines. The free-spin and regular builders return a plain delay
 * when there is no win. Otherwise they build AnimationLinesData lists of items, each holding the
 * lines to draw and the icons to animate, and wrap them with sound actions. CreateIconInfo maps
 * board positions to reel, row and icon id. The per-mode lists then decide which icons get bound
 * lines and which are animated, and colours are looked up per icon id through the line model.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Graphics;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Plugin.Common.Slot.Renvatra;
using Plugin.VideoSlot;
using Color = Evtero.Color;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using LineActions = ReelsEngine.BaseGame.ActionPlans.Line;
using Sounds = ReelsEngine.BaseGame.ActionPlans.Sounds;

namespace Plugin.Common.Slot.Slot.Slot70
{
	/// <summary>
	/// Extends the regular-wild builder with sound models for both modes, a slot state source and
	/// four exclusion lists of icon ids.
	/// </summary>
	public class NoWinLinesActionPlanBuilder : RegularWildActionPlanBuilder
	{
		/// <summary>
		/// The scatter and bonus builders pick between these by the current mode and ignore the
		/// sounds argument they receive.
		/// </summary>
		protected readonly IReelSoundModel _regularSpinSoundModel;
		protected readonly IReelSoundModel _freeSpinSoundModel;
		/// <summary>
		/// Read only for IsFreeSpins, to choose the sound model.
		/// </summary>
		protected readonly SlotStateListener _slotState;
		/// <summary>
		/// Icon ids whose symbol bound lines are left out of regular-game items; the free list
		/// plays the same role in short-blink items.
		/// </summary>
		protected readonly List<int> _iconsToExcludeLinesRegular;
		protected readonly List<int> _iconsToExcludeLinesFree;
		/// <summary>
		/// Icon ids left out of icon animation in the all-lines item and in short-blink items;
		/// single-line items animate every icon regardless.
		/// </summary>
		protected readonly List<int> _iconsToExcludeAnimRegular;
		protected readonly List<int> _iconsToExcludeAnimFree;

		public NoWinLinesActionPlanBuilder(
			ReelEngine engine,
			ILineModel lineModel,
			IReelsLinesObject lineRenderer,
			FastString animationName,
			IList<IReelAnimationActivator> anticipatorActivator,
			IReelAnimationActivator wildActivator,
			IReelAnimationActivator featureActivator,
			List<IconDescr> wildIcons,
			IWildEnumerator wildEnumerator,
			IReelSoundModel regularSpinSoundModel,
			IReelSoundModel freeSpinSoundModel,
			SlotStateListener slotState,
			List<int> iconsToExcludeLinesRegular,
			List<int> iconsToExcludeLinesFree,
			List<int> iconsToExcludeAnimRegular,
			List<int> iconsToExcludeAnimFree) : base(engine, lineModel, lineRenderer, animationName,
			anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
		{
			_regularSpinSoundModel = regularSpinSoundModel;
			_freeSpinSoundModel = freeSpinSoundModel;
			_slotState = slotState;
			_iconsToExcludeLinesRegular = iconsToExcludeLinesRegular;
			_iconsToExcludeLinesFree = iconsToExcludeLinesFree;
			_iconsToExcludeAnimRegular = iconsToExcludeAnimRegular;
			_iconsToExcludeAnimFree = iconsToExcludeAnimFree;
		}

		/// <summary>
		/// Stops the spin-start sound while, in sequence, the short blink runs and then the base
		/// scatter animation follows.
		/// </summary>
		public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines,
			List<List<int>> viewReels,
			ISpinConfig config,
			IAnticipationConfig anticipatorConfig,
			IReelSoundModel sounds)
		{
			// The sounds parameter is replaced, so the base call below also receives the model for
			// the current mode.
			sounds = _slotState.IsFreeSpins ? _freeSpinSoundModel : _regularSpinSoundModel;
			var data = CreateShortBlinkAnimationData(winLines, viewReels);
			return new ParallelAction(new List<AbstractIntervalAction>
			{
				Sounds.Stop(sounds.GetStartSpinSound()),
				new SequenceAction(new List<AbstractIntervalAction>
				{
					LineActions.StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration,
						config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
					base.BuildScatterLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds)
				}, true)
			});
		}

		public override AbstractIntervalAction BuildBonusLineAnimation(List<Line> winLines, List<List<int>> viewReels,
			ISpinConfig config,
			IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
		{
			sounds = _slotState.IsFreeSpins ? _freeSpinSoundModel : _regularSpinSoundModel;
			var data = CreateShortBlinkAnimationData(winLines, viewReels);
			// Unlike the scatter version this is a sequence, so the win sound only starts after
			// the blink and the base bonus animation have finished.
			return new SequenceAction(new List<AbstractIntervalAction>
			{
				Sounds.Stop(sounds.GetStartSpinSound()),
				new SequenceAction(new List<AbstractIntervalAction>
				{
					LineActions.StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration,
						config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
					base.BuildBonusLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds)
				}, true),
				Sounds.Play(sounds.GetWinSound())
			}, true);
		}

		public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels,
			ISpinConfig config, IReelSoundModel sounds)
		{
			// An empty list gives only the configured no-win pause.
			if (winLines.Count <= 0)
			{
				return ActionPlans.Delay(config.NoWinDelay);
			}

			var data = CreateShortBlinkAnimationData(winLines, viewReels);
			var actions = new List<AbstractIntervalAction>();
			// The spin-start sound stops in the same step that the win sound starts.
			actions.Add(new ParallelAction(
				Sounds.Stop(sounds.GetStartSpinSound()),
				Sounds.Play(sounds.GetWinSound())));
			actions.Add(LineActions.StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration,
				config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator));
			// Holds for BlinkDuration times BlinkIterations, for example 0.5 × 3 = 1.5, before the
			// win sound is stopped.
			actions.Add(ActionPlans.Delay(config.BlinkDuration*config.BlinkIterations));
			actions.Add(Sounds.Stop(sounds.GetWinSound()));
			return new SequenceAction(actions);
		}

		public override AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines, List<List<int>> viewReels,
			ISpinConfig config, IReelSoundModel sounds)
		{
			if (winLines.Count <= 0)
			{
				return ActionPlans.Delay(config.NoWinDelay);
			}

			var data = new AnimationLinesData();
			var iconInfo = CreateIconInfo(winLines, viewReels);

			// Item order matters: an empty first item, then all lines together, then one item per
			// win line; the tiger sound pass starts at index 1, so the empty item gets no sound.
			data.Add(new AnimationLinesDataItem());
			data.Add(CreateAllLinesAnimationItem(iconInfo));

			foreach (Line line in winLines)
			{
				data.Add(CreateSingleLineAnimationItem(line, iconInfo));
			}

			var actions = new List<AbstractIntervalAction>();
			// The line animation repeats while the sound plan built from the same data runs beside
			// it.
			actions.Add(new ParallelAction(
				new RepeatAction(LineActions.StartLineAnimations(engine, lineRenderer, data, animationName,
					config.BlinkDuration, config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator)),
				GetStartLineSoundAction(data, config, sounds)));
			return new SequenceAction(actions);
		}

		/// <summary>
		/// Builds one item covering every winning position at once, with each bound line drawn in
		/// its own icon's colour.
		/// </summary>
		protected virtual AnimationLinesDataItem CreateAllLinesAnimationItem(IReadOnlyDictionary<int, IconInfo> iconInfo)
		{
			AnimationLinesDataItem result = new AnimationLinesDataItem();

			foreach (var key in iconInfo.Keys)
			{
				if (!_iconsToExcludeLinesRegular.Contains(iconInfo[key].IconId))
				{
					var line = lineModel.GetSymbolBoundLine(key);
					result.LinesBatch.Add(new ColoringLine(GetBoundColor(iconInfo[key].IconId), line.Line));
				}

				if (!_iconsToExcludeAnimRegular.Contains(iconInfo[key].IconId))
				{
					result.IconsBatch.Add(new IconIndex(iconInfo[key].ReelId, iconInfo[key].RowId, iconInfo[key].IconId,
						isAnimated: true));
				}
			}

			return result;
		}

		/// <summary>
		/// Colours the whole line by its first non-wild icon: for icons [wild, 5, 7] the colour of
		/// 5 is used, and an all-wild line uses its first icon. Every icon on the line is animated;
		/// only bound lines are filtered.
		/// </summary>
		protected virtual AnimationLinesDataItem CreateSingleLineAnimationItem(Line line, Dictionary<int, IconInfo> iconInfo)
		{
			AnimationLinesDataItem result = new AnimationLinesDataItem();
			var icons = line.IconsIndexes.Select(p => iconInfo[p].IconId).ToList();
			Color boundColor = GetBoundColor(icons[0]);
			if (icons.Any(p => !WildIcons.Any(i => i.IconIndex == p)))
			{
				var index = icons.First(p => !WildIcons.Any(i => i.IconIndex == p));
				boundColor = GetBoundColor(index);
			}

			foreach (var index in line.IconsIndexes)
			{
				result.IconsBatch.Add(new IconIndex(iconInfo[index].ReelId, iconInfo[index].RowId, iconInfo[index].IconId,
					isAnimated: true));
				if (!_iconsToExcludeLinesRegular.Contains(iconInfo[index].IconId))
				{
					result.LinesBatch.Add(new ColoringLine(boundColor, lineModel.GetSymbolBoundLine(index).Line));
				}
			}

			return result;
		}

		/// <summary>
		/// Free-spin counterpart of the all-lines item, filtered by the free-mode lists and
		/// coloured per icon.
		/// </summary>
		protected virtual AnimationLinesDataItem CreateFreespinIconAnimationItem(IEnumerable<int> iconsIndexes, Dictionary<int, IconInfo> iconInfo)
		{
			AnimationLinesDataItem result = new AnimationLinesDataItem();

			foreach (var index in iconsIndexes)
			{
				if (!_iconsToExcludeLinesFree.Contains(iconInfo[index].IconId))
				{
					Color boundColor = GetBoundColor(iconInfo[index].IconId);
					result.LinesBatch.Add(new ColoringLine(boundColor, lineModel.GetSymbolBoundLine(index).Line));
				}

				if (!_iconsToExcludeAnimFree.Contains(iconInfo[index].IconId))
				{
					result.IconsBatch.Add(new IconIndex(iconInfo[index].ReelId, iconInfo[index].RowId, iconInfo[index].IconId,
						isAnimated: true));
				}
			}

			return result;
		}

		/// <summary>
		/// Positions count across the reels first, so with 5 reels position 7 is reel 2, row 1, and
		/// its icon is viewReels[2][1]. Distinct keeps a position shared by several lines only
		/// once, which ToDictionary needs to avoid a duplicate-key exception.
		/// </summary>
		protected virtual Dictionary<int, IconInfo> CreateIconInfo(IEnumerable<Line> winLines, IReadOnlyList<List<int>> viewReels)
		{
			return winLines.SelectMany(p => p.IconsIndexes).Distinct().ToList().Select(p => new IconInfo
			{
				OrdinalNumber = p,
				ReelId = p%reelCount,
				RowId = p/reelCount,
				IconId = viewReels[p%reelCount][p/reelCount]
			}).ToDictionary(p => p.OrdinalNumber, p => p);
		}

		/// <summary>
		/// Used by the scatter, bonus and free-spin builders; it always applies the free-mode
		/// exclusion lists, even in the regular game.
		/// </summary>
		protected virtual AnimationLinesData CreateShortBlinkAnimationData(List<Line> winLines,
			List<List<int>> viewReels)
		{
			var result = new AnimationLinesData();
			var iconInfo = CreateIconInfo(winLines, viewReels);
			var iconsIndexes = winLines.SelectMany(p => p.IconsIndexes).Distinct().ToList();

			result.Add(new AnimationLinesDataItem());
			result.Add(CreateFreespinIconAnimationItem(iconsIndexes, iconInfo));
			return result;
		}

		/// <summary>
		/// Takes the colour of the first entry the line model returns for this icon id; a null line
		/// model gives white.
		/// </summary>
		protected virtual Color GetBoundColor(int index)
		{
			var lineModelCustom = (NoWinLinesLineModel)lineModel;
			if (lineModelCustom == null)
			{
				return Color.White;
			}

			return lineModelCustom.GetColorData(index)[0].Color;
		}
	}
}
