/*
 * Replaces the bonus-line animation of BaseActionPlanBuilder when bonus icon ids are configured.
 * It builds two steps: first the lines of the winning lines, then, for each line holding a bonus
 * icon, every position of that line as a yellow symbol-bound line with its icon marked. Both go to
 * MakeCustomSequenceActions with the config's blink iterations.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    class CustomBonusActionPlanBuilder : BaseActionPlanBuilder
    {
        private readonly IList<int> _bonusIcons;

        public CustomBonusActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, Plugin.Common.Slot.Slot.ICustomBonusGraphicsSlotParams bonusParams) : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            // Without bonus params _bonusIcons stays null, and BuildBonusLineAnimation falls back
            // to the base version.
            if (bonusParams == null) return;
            _bonusIcons = bonusParams.BonusIcons;
        }

        public override AbstractIntervalAction BuildBonusLineAnimation(List<Line> winLines, List<List<int>> viewReels, 
            ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            if (_bonusIcons == null)
            {
                return base.BuildBonusLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds);
            }

            var lines = new AnimationLinesData();
            var linesDataItem = new AnimationLinesDataItem();
            var linedBonusIndexes = new List<int>();
            foreach (var line in winLines)
            {
                // Positions are flat indexes split by reelCount: with 5 reels, index 7 is reel 2,
                // row 1. The query yields the first bonus icon id on the line, or -1 when there is
                // none.
                var bonusIconIndex = line.IconsIndexes.Select(p =>
                {
                    var iconIndex = viewReels[p % reelCount][p / reelCount];
                    return _bonusIcons.Contains(iconIndex) ? iconIndex : -1;
                }).Where(i => i != -1).DefaultIfEmpty(-1).First();
                // All positions of such a line are collected, not only the bonus ones; a position
                // on two bonus lines is added twice.
                if (_bonusIcons.Contains(bonusIconIndex))
                {
                    linedBonusIndexes.AddRange(line.IconsIndexes);
                }

                // LineIndex 0 gets no drawn line, and index n maps to lineModel line n - 1.
                if (line.LineIndex != 0)
                {
                    linesDataItem.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
                }
            }
            lines.Add(linesDataItem);
            // A new item keeps the bonus positions in a step of their own, after the lines step.
            linesDataItem = new AnimationLinesDataItem();

            foreach (var linedBonusIndex in linedBonusIndexes)
            {
                linesDataItem.LinesBatch.Add(new ColoringLine(Color.Yellow, lineModel.GetSymbolBoundLine(linedBonusIndex).Line));

                var reelIndex = linedBonusIndex % reelCount;
                var symbolIndex = linedBonusIndex / reelCount;
                var iconIndex = viewReels[reelIndex][symbolIndex];
                linesDataItem.IconsBatch.Add(new IconIndex(reelIndex, symbolIndex, iconIndex, true));
            }
            lines.Add(linesDataItem);

            return new SequenceAction(MakeCustomSequenceActions(viewReels, new List<AbstractIntervalAction>(), new List<AbstractIntervalAction>(), 
                lines, config, sounds, config.BlinkIterations));
        }
    }
}
