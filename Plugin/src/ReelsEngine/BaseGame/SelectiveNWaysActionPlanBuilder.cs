/*
 * Ways presentation that leaves out the icon ids listed in _exceptIconsFromLines: their positions
 * are dropped from the icon map, so they are neither outlined nor highlighted. For single-line
 * data the win lines themselves are then stripped of those positions before the per-line items are
 * built.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Graphics;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame
{
    internal class SelectiveNWaysActionPlanBuilder : NWaysActionPlanBuilder
    {
		private List<int> _exceptIconsFromLines;

		public SelectiveNWaysActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<int> exceptIconsFromLines, List<int> miniGameIndexes)
			: base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator, miniGameIndexes)
        {
			_exceptIconsFromLines = exceptIconsFromLines;
        }

		protected override Dictionary<int, IconInfo> CreateIconInfo(IEnumerable<Line> winLines, IReadOnlyList<List<int>> viewReels)
		{
			var iconsList = winLines
			.SelectMany(p => p.IconsIndexes)
			.Distinct()
			.ToList()
			.Select(p => new IconInfo {
				Index = p,
				ReelId = p % reelCount,
				LineId = p / reelCount,
				DrawId = viewReels[p % reelCount][p / reelCount]
			}).ToList();

			// Removes every position whose icon id is in the except list; the remaining positions
			// are still distinct, so ToDictionary meets no duplicate key.
			iconsList.RemoveAll(p => _exceptIconsFromLines.FindIndex(exceptIcon => p.DrawId == exceptIcon) != -1);
			return iconsList.ToDictionary(p => p.Index, p => p);
		}

		private void RemoveUnusedInLines(IEnumerable<Line> winLines, Dictionary<int, IconInfo> infos)
		{
			foreach (var item in winLines)
			{
				// This changes the caller's Line objects: their IconsIndexes lose the excluded
				// positions for anything that reads them afterwards.
				item.IconsIndexes.RemoveAll(p => !infos.ContainsKey(p));
			}
		}

		protected override AnimationLinesData CreateAnimationSingleLinesData(List<Line> winLines, List<List<int>> viewReels)
		{
			var info = CreateIconInfo(winLines, viewReels);
			// Must run after the map is built and before the single-line items, which look up each
			// line position in info and would throw KeyNotFoundException on an excluded one.
			RemoveUnusedInLines(winLines, info);
			var data = CreateAnimationAllLinesData(winLines, viewReels, info);

			foreach (var line in winLines)
			{
				data.Add(CreateSingleLineAnimationItem(line, info));
			}

			return data;
		}
	}
}
