/*
 * Builds the animation plans for stopping an anticipated spin and for showing wins with their wild
 * animations, line sounds and highlighted symbols. Every highlighted symbol is looked up through
 * the substitute wild component, so the drawn icon can differ from the raw reel symbol. The
 * scatter path gathers payline and non-payline wins into data items and lets the base class add
 * wild start and stop actions. It then hands everything to the custom sequence override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Graphics;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using LineAnimationActionPlan = ReelsEngine.BaseGame.ActionPlans.Line;
using Plugin.Common.Slot.Components;

namespace Plugin.Common.Slot.Slot.Slot108
{
    internal class Slot108ActionPlanBuilder : BaseActionPlanBuilder
    {
        /// <summary>
        /// Turns a reel symbol at a given reel and row into the icon id that is drawn; used
        /// wherever a win symbol is highlighted.
        /// </summary>
        private readonly Slot108SubstituteWildComponent _substituteWild;

        public Slot108ActionPlanBuilder(ReelEngine engine,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            FastString animationName,
            IList<IReelAnimationActivator> anticipatorActivator,
            IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator,
            List<IconDescr> wildIcons,
            IWildEnumerator wildEnumerator,
            Slot108SubstituteWildComponent substituteWild) : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            _substituteWild = substituteWild;
        }

        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
        {

            // The anticipation stop runs first, and only then is the start-spin sound faded out.
            return new SequenceAction(new List<AbstractIntervalAction>
            {
				Slot108ActionPlans.Spin.AnticipationSpinStop(engine, viewReels, config, spinConfig, anticipatorActivator, sounds),
                Sounds.FadeStop(sounds.GetStartSpinSound())
            }, true);
        }

		public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
			AnimationLinesData data = new AnimationLinesData();
			AnimationLinesDataItem regularLineDataItem = new AnimationLinesDataItem();
		    // Line indexes are one-based here, so line N reads model line N - 1; index 0 marks a
		    // win that is not a payline and is handled below.
		    foreach (Line line in winLines)
			{
                if(line.LineIndex != 0)
			    {
				    regularLineDataItem.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
				}
			}

			data.Add(regularLineDataItem);
			// Stays null when no win has line index 0; the loop below only touches it for such
			// wins, so it is never used while null.
			List<int> excludedSymbols = null;
			if (winLines.Any(line => line.LineIndex == 0))
			{
				excludedSymbols = new List<int>();
			}
			for (int i = 0; i < winLines.Count; i++)
			{
				if (winLines[i].LineIndex == 0)
				{
					excludedSymbols.AddRange(winLines[i].IconsIndexes);
				}
			}
			var startWilds = new List<AbstractIntervalAction>();
			var stopWilds = new List<AbstractIntervalAction>();
			BuildWildAnimations(viewReels, winLines, data, startWilds, stopWilds, regularLineDataItem);

			AnimationLinesDataItem excludedLineDataItem = new AnimationLinesDataItem();
			if (excludedSymbols != null)
			{
			    foreach (var excludedSymbol in excludedSymbols)
			    {
			        excludedLineDataItem.LinesBatch.Add(new ColoringLine(Color.Yellow, lineModel.GetSymbolBoundLine(excludedSymbol).Line));
			        // Icon indexes run row by row: with 5 reels, index 7 gives reel 7 % 5 = 2 and
			        // row 7 / 5 = 1. An index listed by two non-payline wins is added twice.
			        var reelIndex = excludedSymbol % reelCount;
			        var rowIndex = excludedSymbol / reelCount;
			        var iconIndex = _substituteWild.GetIconId(viewReels[reelIndex][rowIndex], reelIndex, rowIndex);
			        excludedLineDataItem.IconsBatch.Add(new IconIndex(reelIndex, rowIndex, iconIndex, true));
			    }
			}

			// Added even when it holds nothing, and after whatever BuildWildAnimations put into
			// data.
			data.Add(excludedLineDataItem);
			return new SequenceAction(MakeCustomSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, config.BlinkIterations));

		}

		/// <summary>
		/// Stops the start-spin sound, starts the wilds, plays the line animations and the line
		/// sound side by side for blinkIterations blinks, then stops the wilds, returned in that
		/// running order.
		/// </summary>
		protected override List<AbstractIntervalAction> MakeCustomSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config,
			IReelSoundModel sounds, int blinkIterations)
		{
			var actions = new List<AbstractIntervalAction>();

			actions.Add(Sounds.Stop(sounds.GetStartSpinSound()));
			actions.Add(new ParallelAction(startWilds));
			actions.Add(new ParallelAction(
				LineAnimationActionPlan.StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration,
					blinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
				Slot108ActionPlans.Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration,
					blinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)));
			actions.Add(new ParallelAction(stopWilds));

			return actions;
		}

		/// <summary>
		/// Same order as the custom sequence but without stopping the start-spin sound; the line
		/// animation is wrapped in a repeat action and takes its blink count from config, while the
		/// sound takes the blinkIterations argument.
		/// </summary>
		protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
		{
			var actions = new List<AbstractIntervalAction>();
			actions.Add(new ParallelAction(startWilds));
			actions.Add(new ParallelAction(new RepeatAction(
				LineAnimationActionPlan.StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration,
					config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator)),
				Slot108ActionPlans.Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration, blinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)));
			actions.Add(new ParallelAction(stopWilds));

			return actions;
		}
		/// <summary>
		/// Each symbol of the win gets a bound line in the payline's colour and is cut out of the
		/// polyline; what remains is added last as a white line of the payline's width.
		/// </summary>
		protected override AnimationLinesDataItem MakeExcludedLineDataItem(Line winLine, List<List<int>> viewReels, int wildIconIndex = -1)
		{
			AnimationLinesDataItem dataItem = new AnimationLinesDataItem();
			int lineIndex = winLine.LineIndex - 1;
			PolylineData polyline = lineModel.GetLineData(lineIndex);
			Color color = lineModel.GetLine(lineIndex).Line.Vertices[0].Color;
			float lineWidth = lineModel.GetLine(lineIndex).Line.Width;
			foreach (var iconIndex in winLine.IconsIndexes)
			{
				var reelIndex = iconIndex % reelCount;
				var rowIndex = iconIndex / reelCount;
				var icone = _substituteWild.GetIconId(viewReels[reelIndex][rowIndex], reelIndex, rowIndex);
				dataItem.IconsBatch.Add(new IconIndex(reelIndex, rowIndex, icone, true));
				Tuple<ColoringLine, PolylineData> boundParam = GetBoundParams(false, reelIndex, iconIndex, icone);
				boundParam.Item1.Color = color;
				// The polyline is reassigned on each pass, so the cuts add up and the final line
				// has every symbol of the win removed.
				polyline = lineExcluder.Exclude(polyline, boundParam.Item2);
				dataItem.LinesBatch.Add(new ColoringLine(boundParam.Item1));
			}

			dataItem.LinesBatch.Add(new ColoringLine(Color.White, new Polyline(polyline, lineWidth, false)));
			return dataItem;
		}
    }
}
