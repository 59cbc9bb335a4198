/*
 * Presents a regular-spin win in two skippable series. The first plays the win sound while all
 * non-bonus win lines blink together, then shows each such line on its own with its symbol frames,
 * icon animation and a symbol sound. The second repeats a cycle of the all-lines blink followed by
 * each line without sound. A line counts as a bonus line when every symbol on it is a bonus
 * symbol, and such lines are left out of every step.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Graphics;
using Evtero.Scene;
using Plugin.Common.Slot.Actions.Skip;
using Plugin.Common.Slot.Actions.Sounds;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Actions.Lines
{
    internal class RegularSpinLineAction : BaseAnimWinLineAction
    {
        private readonly List<int> _bonusIndexes;
        public List<int> WildIcons { get; private set; }
        public PolylineExcluder LineExcluder { get; private set; }
        /// <summary>
        /// GetAnimationItem looks here for a line's animation data before building a new item.
        /// </summary>
        public Dictionary<Line, AnimationLinesDataItem> AnimationItems { get; private set; }

        public RegularSpinLineAction(
            ReelEngine engine, 
            List<List<int>> viewReels,
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            FastString animation,
            List<int> wildIcons,
            List<int> bonusIndexes,
            BaseSoundSceneObject sound) 
            : base(
                engine, winLines, viewReels, lineModel, lineRenderer, config, sound, animation)
        {   
            _bonusIndexes = bonusIndexes;
            WildIcons = wildIcons;
            LineExcluder = new PolylineExcluder();
            AnimationItems = new Dictionary<Line, AnimationLinesDataItem>();
        }


        protected override AbstractIntervalAction Build()
        {
            var winLines = WinLines.ToArray();
            // Nothing is shown when there are no win lines, or when the only win line is made
            // entirely of bonus symbols.
            if (winLines.Length == 0 || (winLines.Length == 1 && IsBonusWinLine(winLines[0]))) return new EmptyAction();

            var allLinesBlink = AllLineBlinkAction();

            var soundBlinks = new List<AbstractIntervalAction>()
                                     {
                                         new PlaySoundAction(WinSound), 
                                         allLinesBlink, 
                                         new StopSoundAction(WinSound)
                                     };

            // The repeated cycle opens with the same all-lines blink before stepping through the
            // lines one by one.
            var singleLinesActions = new List<AbstractIntervalAction>() { allLinesBlink};
            foreach (var line in WinLines.Where(line => !IsBonusWinLine(line)))
            {
                soundBlinks.Add(GetSingleLineWithSoundAction(line));
                singleLinesActions.Add(GetSingleLineWithoutSoundAction(line));
            }

            return new SeriesAction(
                  new SkippableSeriesAction(soundBlinks),
                  new RepeatAction(new SkippableSeriesAction(singleLinesActions)));
        }

        protected virtual AbstractIntervalAction AllLineBlinkAction(bool isRepeating = true)
        {
            return new AllLinesBlinkAction(Engine, GetColoringLines(), LineRenderer, Config);
        }

        protected override IEnumerable<ColoringLine> GetColoringLines()
        {
            return WinLines.Where(line => !IsBonusWinLine(line)).Select(line => LineModel.GetLine(line.LineIndex - 1)).ToList();
        }

        protected virtual AbstractIntervalAction GetSingleLineWithoutSoundAction(Line line)
        {
            return new SingleLineBlinkAction(Engine, WinLines, LineModel, LineRenderer, Config, Animation, GetAnimationItem(line), singleAnimName: null);
        }

        protected virtual AbstractIntervalAction GetSingleLineWithSoundAction(Line line)
        {
            // Wild icons are passed so that the line's sound comes from a non-wild symbol whenever
            // the line has one.
            return new SingleLineSoundBlinkAction(
                Engine,
                WinLines,
                LineModel,
                LineRenderer,
                Config,
                Animation,
                GetAnimationItem(line),
                WildIcons);
        }

        protected virtual AnimationLinesDataItem GetAnimationItem(Line line)
        {
            AnimationLinesDataItem animationItem;
            // When AnimationItems holds no entry for the line, a new item is built.
            return AnimationItems.TryGetValue(line, out animationItem) ? animationItem : CreateAnimationItem(line);
        }

        protected virtual AnimationLinesDataItem CreateAnimationItem(Line winLine, int wildIconIndex = -1)
        {
            var animationItem = new AnimationLinesDataItem();

            // get win line data
            int lineIndex = winLine.LineIndex - 1;
            var polyline = LineModel.GetLineData(lineIndex);
            // The first vertex's color stands for the whole line and is reused for the symbol
            // frames.
            var lineColor = LineModel.GetLine(lineIndex).Line.Vertices[0].Color;
            float lineWidth = LineModel.GetLine(lineIndex).Line.Width;

            int reelCount = Engine.ReelConfig.ReelCount;

            // fill associated indexes
            foreach (var iconIndex in winLine.IconsIndexes)
            {
                // For example, with 5 reels, position 12 is reel 2 and row 2.
                int reelIndex = iconIndex % reelCount;
                int line = iconIndex / reelCount;
                int drawableIndex = ViewReels[reelIndex][line];

                // Every symbol on the line is marked as animated. The loop also recolors the
                // model's frame for that symbol to the line color. It then passes the polyline
                // through LineExcluder with that frame's data, so each symbol narrows what remains
                // of the line.
                animationItem.IconsBatch.Add(new IconIndex(reelIndex, line, drawableIndex, true));

                // set color for symbol lines
                LineModel.GetSymbolBoundLine(iconIndex).Color = lineColor;

                // update line
                polyline = LineExcluder.Exclude(polyline, LineModel.GetSymbolBoundLineData(iconIndex));

                // fill lines batch
                animationItem.LinesBatch.Add(new ColoringLine(lineColor, LineModel.GetSymbolBoundLine(iconIndex).Line));
            }

            // Whatever is left of the line after all exclusions is added in white at the line's
            // original width.
            animationItem.LinesBatch.Add(new ColoringLine(Color.White, new Polyline(polyline, lineWidth, false)));

            return animationItem;
        }

        private bool IsBonusWinLine(Line line)
        {
            // Returns true only when every symbol on the line is in the bonus set. A line with no
            // icon positions also counts as a bonus line.
            int reelCount = Engine.ReelConfig.ReelCount;
            for (int i = 0; i < line.IconsIndexes.Count; i++)
            {
                int reelIndex = line.IconsIndexes[i] % reelCount;
                int iconIndex = line.IconsIndexes[i] / reelCount;

                int value = ViewReels[reelIndex][iconIndex];
                if (!_bonusIndexes.Contains(value))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
