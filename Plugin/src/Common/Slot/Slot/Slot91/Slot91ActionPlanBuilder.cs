/*
 * Builds the action sequences that show a spin's wins on this slot's reels, for regular,
 * auto-spin, scatter and bonus outcomes. Each Build method fills an AnimationLinesData with items,
 * each a batch of highlighted lines and icons, and passes it with any wild start and stop actions
 * to a base-class sequence maker. The overridden sequence makers then wrap the base result with
 * the extra-wild component's actions. Regular and bonus wins first merge all zero-payout lines
 * into one line with LineIndex 0. Icon positions are flat indexes, decoded as reel = index %
 * reelCount and row = index / reelCount.
 */
namespace Plugin.Common.Slot.Slot.Slot91
{
    using System.Collections.Generic;
    using System.Linq;

    using Evtero;
    using Evtero.Actions;
    using Evtero.Graphics;

    using ReelsEngine;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.Config;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using ReelsEngine.Lines;
    using ReelsEngine.ReelsSceneObjects;

    internal class Slot91ActionPlanBuilder : BaseActionPlanBuilder
    {
        /// <summary>
        /// Shared extra-wild component. Its IsBonus flag decides whether the regular and auto-spin
        /// sequences get the extra actions; the custom sequence gets them regardless.
        /// </summary>
        private Slot91ExtraWildComponent _extraWildComponent;

        public Slot91ActionPlanBuilder(
            ReelEngine engine,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            FastString animationName,
            IList<IReelAnimationActivator> anticipatorActivator,
            IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator,
            List<IconDescr> wildIcons,
            IWildEnumerator wildEnumerator,
            Slot91ExtraWildComponent extraWildComponent
            )
        : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            _extraWildComponent = extraWildComponent;
        }

        /// <summary>
        /// Builds one item for a win line. Each win icon goes into the item with its bound outline
        /// in the line's color, and each icon's bound is cut out of the line's polyline. The cut
        /// line is then added last in white. LineIndex is 1-based, hence LineIndex - 1 for the line
        /// model lookup.
        /// </summary>
        protected override AnimationLinesDataItem MakeExcludedLineDataItem(Line winLine, List<List<int>> viewReels, int wildIconIndex = -1)
        {
            var item = new AnimationLinesDataItem();
            int index = winLine.LineIndex - 1;
            PolylineData lineData = lineModel.GetLineData(index);
            Color color = lineModel.GetLine(index).Line.Vertices[0].Color;
            float lineWidth = lineModel.GetLine(index).Line.Width;
            int wildSize = WildEnumerator.WildSize;
            foreach (var iconIndex in winLine.IconsIndexes)
            {
                // Flat index to reel and row: with reelCount 5, iconIndex 7 gives reel 2, row 1.
                int i = iconIndex % reelCount;
                int j = iconIndex / reelCount;
                int iconId = GetDrawableId(viewReels[i][j]);
                int viewReelSize = viewReels[i].Count;
                // An icon is a clear wild only when its drawable id equals wildIconIndex and
                // WildSize equals the reel's visible row count. Such icons get the false flag in
                // IconIndex and a bound built with clearIsWild true.
                var clearIsWild = iconId == wildIconIndex && wildSize == viewReelSize;
                item.IconsBatch.Add(new IconIndex(i, j, iconId, !clearIsWild));
                var line = GetBoundParams(clearIsWild, i, iconIndex, iconId);
                line.Item1.Color = color;
                // lineData is reassigned on each pass, so the exclusions pile up over all icons of
                // the line before the final white polyline is drawn.
                lineData = lineExcluder.Exclude(lineData, line.Item2);
                item.LinesBatch.Add(new ColoringLine(line.Item1));
            }
            item.LinesBatch.Add(new ColoringLine(Color.White, new Polyline(lineData, lineWidth))); // adds common lineModel with excluded points
            return item;
        }

        /// <summary>
        /// Fills data with two items in order: first all paying lines (LineIndex != 0) drawn
        /// together, then the scatter icons with yellow bounds. Only the first line with LineIndex
        /// 0 supplies scatter icons. If there is none, the second item is still added, just empty.
        /// </summary>
        public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            var data = new AnimationLinesData();
            var winDataItem = new AnimationLinesDataItem();
            foreach (Line line in winLines)
            {
                if (line.LineIndex != 0)
                {
                    winDataItem.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
                }
            }

            data.Add(winDataItem);
            List<int> scatterIconIndexes = null;

            for (int i = 0; i < winLines.Count; i++)
            {
                if (winLines[i].LineIndex == 0)
                {
                    scatterIconIndexes = winLines[i].IconsIndexes;
                    break;
                }
            }

            var startWilds = new List<AbstractIntervalAction>();
            var stopWilds = new List<AbstractIntervalAction>();
            // Wild animations are built against the lines item and data before the scatter item
            // exists, so they only see the first step.
            BuildWildAnimations(viewReels, winLines, data, startWilds, stopWilds, winDataItem);
            // A fresh item makes the scatter highlight a separate second step; the previous item
            // is already in data.
            winDataItem = new AnimationLinesDataItem();
            if (scatterIconIndexes != null)
            {
                foreach (int iconIndex in scatterIconIndexes)
                {
                    winDataItem.LinesBatch.Add(new ColoringLine(Color.Yellow, lineModel.GetSymbolBoundLine(iconIndex).Line));
                    int i = iconIndex % reelCount;
                    int j = iconIndex / reelCount;
                    // The scatter path draws icons through GetDrawableId, unlike the bonus path.
                    int iconId = GetDrawableId(viewReels[i][j]);
                    winDataItem.IconsBatch.Add(new IconIndex(i, j, iconId, true));
                }
            }

            data.Add(winDataItem);
            // Goes through the custom sequence maker, which adds the extra-wild actions even
            // during a bonus.
            return new SequenceAction(MakeCustomSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, config.BlinkIterations));
        }

        /// <summary>
        /// If CheckWinLinesEnabled fails, only a NoWinDelay pause is returned, with no highlights
        /// and no extra-wild actions. Otherwise every paying line is drawn in one item, plus wild
        /// animations.
        /// </summary>
        public override AbstractIntervalAction BuildAutoSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            if (!CheckWinLinesEnabled(winLines, viewReels))
            {
                return ActionPlans.Delay(config.NoWinDelay);
            }

            var data = new AnimationLinesData();
            var item = new AnimationLinesDataItem();
            foreach (Line line in winLines)
            {
                if (line.LineIndex != 0)
                {
                    item.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
                }
            }

            data.Add(item);
            var startWilds = new List<AbstractIntervalAction>();
            var stopWilds = new List<AbstractIntervalAction>();
            BuildWildAnimations(viewReels, winLines, data, startWilds, stopWilds, item);
            return new SequenceAction(MakeSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, config.BlinkIterations));
        }

        public override AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            // The base builder receives the merged lines, so all zero-win lines reach it as a
            // single LineIndex 0 line.
            return base.BuildRegularLineAnimation(CreateNewWinLines(winLines, viewReels), viewReels, config, sounds);
        }

        /// <summary>
        /// After merging, icons whose raw reel value is 0 are collected from every line and
        /// highlighted in a second item. Duplicates across lines are kept. No wild start or stop
        /// actions are passed.
        /// </summary>
        public override AbstractIntervalAction BuildBonusLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            winLines = CreateNewWinLines(winLines, viewReels);

            var data = new AnimationLinesData();
            var item = new AnimationLinesDataItem();
            var iconIndexesToMultiply = new List<int>();

            foreach (Line line in winLines)
            {
                List<int> zeroIcons = line.IconsIndexes.Where(p => viewReels[p % reelCount][p / reelCount] == 0).ToList();

                if (zeroIcons.Count > 0)
                {
                    iconIndexesToMultiply.AddRange(zeroIcons);
                }

                if (line.LineIndex != 0)
                {
                    item.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
                }
            }

            data.Add(item);

            item = new AnimationLinesDataItem();

            foreach (int iconIndex in iconIndexesToMultiply)
            {
                item.LinesBatch.Add(new ColoringLine(Color.Yellow, lineModel.GetSymbolBoundLine(iconIndex).Line));
                int i = iconIndex % reelCount;
                int j = iconIndex / reelCount;
                // Here the raw reel value is used as the icon id, without GetDrawableId.
                int iconId = viewReels[i][j];
                item.IconsBatch.Add(new IconIndex(i, j, iconId, true));
            }

            data.Add(item);

            return new SequenceAction(MakeCustomSequenceActions(viewReels, new List<AbstractIntervalAction>(), new List<AbstractIntervalAction>(), data, config, sounds, config.BlinkIterations));
        }

        // заменяет все линии(видимые на оставшейся доске) со ставкой 0 на одну линию, содержащуюю все иконки.
        // нужно для того, чтобы циферки выигрышей появлялись на все иконках(сразу),
        // иначе они появляются по очереди, на каждую иконку(1 спин - 1 циферка)
        private List<Line> CreateNewWinLines(List<Line> winLines, List<List<int>> viewReels)
        {
            var result = new List<Line>();
            // LineIndex 0 marks the merged line, so the builders add no line-model entry for it.
            var zeroLine = new Line
                {
                    WinAmount = 0,
                    LineIndex = 0,
                    IconsIndexes = new List<int>()
                };

            foreach (Line line in winLines)
            {
                if (line.WinAmount == 0)
                {
                    foreach (int icon in line.IconsIndexes)
                    {
                        // Contains keeps each icon once: zero lines with icons [0,1,2] and [1,2,3]
                        // give [0,1,2,3].
                        if (!zeroLine.IconsIndexes.Contains(icon))
                        {
                            zeroLine.IconsIndexes.Add(icon);
                        }
                    }
                    continue;
                }

                result.Add(line);
            }

            // The merged line goes last and only if it has icons. Input with no zero-win lines
            // comes back with the same lines in the same order.
            if (zeroLine.IconsIndexes.Count > 0)
            {
                result.Add(zeroLine);
            }

            return result;
        }

        /// <summary>
        /// Inserting at 0 twice puts the random voice first, then the extra-wild animation, then
        /// the base actions, and the pause last. All three are skipped while IsBonus is set.
        /// </summary>
        protected override List<AbstractIntervalAction> MakeSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds,
            int blinkIterations)
        {
            List<AbstractIntervalAction> actions = base.MakeSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, blinkIterations);

            if (!_extraWildComponent.IsBonus)
            {
                actions.Insert(0, _extraWildComponent.GetExtraWildAnimation());
                actions.Insert(0, _extraWildComponent.GetRandomVoiceAction());
                actions.Add(_extraWildComponent.GetPauseAction());
            }

            return actions;
        }

        /// <summary>
        /// Same wrapping as the other sequence makers, but with no IsBonus check.
        /// </summary>
        protected override List<AbstractIntervalAction> MakeCustomSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            List<AbstractIntervalAction> actions = base.MakeCustomSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, blinkIterations);

            actions.Insert(0, _extraWildComponent.GetExtraWildAnimation());
            actions.Insert(0, _extraWildComponent.GetRandomVoiceAction());
            actions.Add(_extraWildComponent.GetPauseAction());

            return actions;
        }

        /// <summary>
        /// Wraps the regular-line sequence the same way, again only outside a bonus.
        /// </summary>
        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            List<AbstractIntervalAction> actions = base.MakeRegularLineSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, blinkIterations);

            if (!_extraWildComponent.IsBonus)
            {
                actions.Insert(0, _extraWildComponent.GetExtraWildAnimation());
                actions.Insert(0, _extraWildComponent.GetRandomVoiceAction());
                actions.Add(_extraWildComponent.GetPauseAction());
            }

            return actions;
        }

        protected override bool CheckWinLinesEnabled(List<Line> winLines, List<List<int>> viewReels)
        {
            // Reel index 4 must exist. When this check passes, the auto-spin path builds full
            // animations even if the base check would report no win.
            if (viewReels[4].Contains(2)) // на 5-м барабане есть скаттер
            {
                return true;
            }
            return base.CheckWinLinesEnabled(winLines, viewReels);
        }

        private int GetDrawableId(int id)
        {
            // Example: 12 stays 12, while 13 becomes 17.
            return id < 13 ? id : id + 4; // в анимациях иконок могут играть обертки того же типа (во фригейме может играть линка = иконке скаттера, если анимируется иконка в линии)
        }
    }
}
