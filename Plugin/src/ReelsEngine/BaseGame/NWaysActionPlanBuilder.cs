/*
 * Builds the win-presentation action plans for ways-style reels, where a win is a set of symbol
 * positions rather than a fixed pay line. Win lines become a map from each distinct position to
 * its reel, row and icon id. That map feeds one item outlining every winning position at once and
 * one item per win line. Regular spins loop through all items in parallel with the line sound,
 * while free and auto spins play the combined item once between starting and stopping the win
 * sound. Outline colours come from the icon id through GetBoundColor.
 */
using Evtero;
using Evtero.Actions;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using System;
using System.Linq;
using System.Collections.Generic;
using Evtero.Graphics;

namespace ReelsEngine.BaseGame
{
	internal class NWaysActionPlanBuilder : BaseActionPlanBuilder
	{
		/// <summary>
		/// Icon ids whose outlines are drawn in _miniGameBoundColor instead of the line model's
		/// colour; GetBoundColor checks this list before anything else.
		/// </summary>
		private List<int> _miniGameIndexes;
		private readonly Color _miniGameBoundColor = Color.Yellow;

		public NWaysActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<int> miniGameIndexes)
			: base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
		{
			this._miniGameIndexes = miniGameIndexes;
		}

		public override Evtero.Actions.AbstractIntervalAction BuildRegularLineAnimation(System.Collections.Generic.List<BaseGame.ReelNetAPI.Line> winLines, System.Collections.Generic.List<System.Collections.Generic.List<int>> viewReels, BaseGame.Config.ISpinConfig config, IReelSoundModel sounds)
		{
			// Item 0 holds every winning position together and each following item one win line,
			// so the repeated animation cycles through the combined view and then each line in
			// turn.
			var animationData = CreateAnimationSingleLinesData(winLines, viewReels);

			return new ParallelAction(
				new RepeatAction(
					ActionPlans.Line.StartLineAnimations(engine, lineRenderer, animationData, animationName,
														 config.BlinkDuration, config.BlinkIterations,
														 WildIcons, WildEnumerator, viewReels, wildActivator)),
				ActionPlans.Sounds.StartLineSound(engine, animationData, animationName,
												  config.BlinkDuration, config.BlinkIterations, sounds,
												  WildIcons, WildEnumerator, viewReels, wildActivator));
		}

		public override Evtero.Actions.AbstractIntervalAction BuildFreeSpinsLineAnimation(System.Collections.Generic.List<BaseGame.ReelNetAPI.Line> winLines, System.Collections.Generic.List<System.Collections.Generic.List<int>> viewReels, BaseGame.Config.ISpinConfig config, IReelSoundModel sounds)
		{
			// With no wins only the no-win delay is returned, and no sound or animation is
			// started.
			if (winLines.Count == 0)
			{
				return ActionPlans.Delay(config.NoWinDelay);
			}
			
			var animationData = CreateAnimationAllLinesData(winLines, viewReels);

			// The win sound is stopped only after the line animation action finishes, so it spans
			// exactly one run of the combined outline.
			return new SequenceAction(new List<AbstractIntervalAction> {
				ActionPlans.Sounds.Play(sounds.GetWinSound()),
				ActionPlans.Line.StartLineAnimations(engine, lineRenderer, animationData, animationName,
													 config.BlinkDuration, config.BlinkIterations,
													 WildIcons, WildEnumerator, viewReels, wildActivator),
				ActionPlans.Sounds.Stop(sounds.GetWinSound())
            });
		}

		public override Evtero.Actions.AbstractIntervalAction BuildAutoSpinsLineAnimation(System.Collections.Generic.List<BaseGame.ReelNetAPI.Line> winLines, System.Collections.Generic.List<System.Collections.Generic.List<int>> viewReels, BaseGame.Config.ISpinConfig config, IReelSoundModel sounds)
		{
			// Auto spins share the free-spins presentation: one combined run, not the repeating
			// cycle of regular spins.
			return BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds);
		}

		/// <summary>
		/// Returns data with a single item outlining all positions; a ready map can be passed in so
		/// the caller's single-line items use the same map, otherwise one is built from the win
		/// lines.
		/// </summary>
		protected virtual AnimationLinesData CreateAnimationAllLinesData(IEnumerable<Line> winLines, List<List<int>> viewReels, Dictionary<int, IconInfo> info = null)
		{
			return new AnimationLinesData {
				CreateAllLinesAnimationItem(info ?? CreateIconInfo(winLines, viewReels))
			};
		}
		
		protected virtual AnimationLinesData CreateAnimationSingleLinesData(List<Line> winLines, List<List<int>> viewReels)
		{
			var info = CreateIconInfo(winLines, viewReels);
			var data = CreateAnimationAllLinesData(winLines, viewReels, info);

			// Single-line items look positions up in the same map, so every position of every win
			// line must be a key of info.
			foreach (var line in winLines) {
				data.Add(CreateSingleLineAnimationItem(line, info));
			}

			return data;
		}

		protected virtual Dictionary<int, IconInfo> CreateIconInfo(IEnumerable<Line> winLines, IReadOnlyList<List<int>> viewReels)
		{
			// Positions are numbered row by row: with 5 reels, index 7 gives reel 7 % 5 = 2 and
			// row 7 / 5 = 1, and its icon id is viewReels[2][1]. Distinct keeps a position shared
			// by several lines once, so ToDictionary never meets a duplicate key.
			return winLines
				.SelectMany(p => p.IconsIndexes)
				.Distinct()
				.ToList()
				.Select(p => new IconInfo {
					Index = p,
					ReelId = p % reelCount,
					LineId = p / reelCount,
					DrawId = viewReels[p % reelCount][p / reelCount]
				})
				.ToDictionary(p => p.Index, p => p);
		}

		protected AnimationLinesDataItem CreateAllLinesAnimationItem(IReadOnlyDictionary<int, IconInfo> iconInfo)
		{
			var item = new AnimationLinesDataItem();

			// Each distinct position gets its symbol outline coloured by the icon it shows; no
			// icons are added, so this item only draws outlines.
			foreach (var idx in iconInfo.Keys)
			{
				var line = lineModel.GetSymbolBoundLine(idx);
				item.LinesBatch.Add(new ColoringLine(GetBoundColor(iconInfo[idx].DrawId), line.Line));
			}

			return item;
		}

		protected virtual AnimationLinesDataItem CreateSingleLineAnimationItem(Line line, Dictionary<int, IconInfo> iconInfo)
		{
			var batch = new AnimationLinesDataItem();

			// Icon ids of the line's positions in line order; a position missing from iconInfo
			// throws KeyNotFoundException.
			var IconsInfo = line.IconsIndexes.Select(p => iconInfo[p].DrawId).ToList();
			Color color = GetBoundColor(IconsInfo[0]);


			// The colour follows the first non-wild icon and stays with the first icon only when
			// every icon is wild: ids wild, wild, 3, 3 give the colour of 3.
			if (IconsInfo.Any(p => WildIcons.FindIndex(x => x.IconIndex == p) == -1))
			{
				int iconId = IconsInfo.First(p => WildIcons.FindIndex(x => x.IconIndex == p) == -1);
				color = GetBoundColor(iconId);
			}

			foreach (var idx in line.IconsIndexes)
			{
				// Every position of the line is highlighted and outlined in the one shared colour.
				batch.IconsBatch.Add(new IconIndex(iconInfo[idx].ReelId, iconInfo[idx].LineId, iconInfo[idx].DrawId, true));
				batch.LinesBatch.Add(new ColoringLine(color, lineModel.GetSymbolBoundLine(idx).Line));
			}

			return batch;
		}			

		protected virtual Color GetBoundColor(int index)
		{
			// A mini-game id wins over the model type; a model that is not NWaysLineModel has no
			// colour sheet, so its outlines are white.
			var nWayLineModel = lineModel as NWaysLineModel;

			if (_miniGameIndexes.Contains(index))
			{
				return _miniGameBoundColor;
			}

			if (nWayLineModel == null)
			{
				return Color.White;
			}

			// Colour sheet entries start at icon id 1: id 3 reads entry 2 and takes the colour of
			// that entry's first item.
			return nWayLineModel.GetColorData(index - 1)[0].Color;
		}

		/// <summary>
		/// Cached placement of one winning position: Index is the position number, ReelId and
		/// LineId the reel and row derived from it, and DrawId the icon shown there.
		/// </summary>
		internal struct IconInfo
		{
			internal int Index { get; set; }

			internal int ReelId { get; set; }

			internal int LineId { get; set; }

			internal int DrawId { get; set; }
		}
	}
}
