/*
 * Presents a bonus win in three stages: it plays the win sound while every win line blinks, then
 * stops the sound. It then runs one single-line blink that frames and animates only the bonus
 * symbols found on any of the win lines. CreateAnimationItem builds the icon set for that last
 * step: it maps each position to a reel and row, and keeps the position only when the symbol there
 * is a bonus icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.Actions.Sounds;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Actions.Lines
{
    internal class BonusLineAction : BaseAnimWinLineAction
    {
        /// <summary>
        /// Drawable symbol indexes that count as bonus symbols; they are compared against the
        /// values in ViewReels.
        /// </summary>
        private readonly List<int> _bonusIcons;

        public BonusLineAction(
            ReelEngine engine,
            List<List<int>> viewReels,
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            FastString animation,
            BaseSoundSceneObject winSound,
            List<int> bonusIcons)
            : base(
                engine, winLines, viewReels, lineModel, lineRenderer, config, winSound, animation)
        {
            _bonusIcons = bonusIcons;
        }

        protected override AbstractIntervalAction Build()
        {
            // An empty wild list is passed to the last step, so every highlighted bonus symbol can
            // supply the sound and the first one that has a sound is used.
            return new SeriesAction(new List<AbstractIntervalAction>
                                        {
                                            new PlaySoundAction(WinSound),
                                            AllLinesBlinkAction(),
                                            new StopSoundAction(WinSound),
                                            new SingleLineSoundBlinkAction(
                                                 Engine,
                                                 WinLines,
                                                 LineModel,
                                                 LineRenderer,
                                                 Config,
                                                 Animation,
                                                 CreateAnimationItem(),
                                                 new int[0])
                                        });
        }

        protected virtual AbstractIntervalAction AllLinesBlinkAction()
        {
            return new AllLinesBlinkAction(Engine, GetColoringLines(), LineRenderer, Config);
        }

        protected AnimationLinesDataItem CreateAnimationItem()
        {
            var animationItem = new AnimationLinesDataItem();
            // Distinct drops positions shared by several win lines, so each symbol gets a single
            // frame and a single animation entry.
            var indexes = WinLines.SelectMany(p => p.IconsIndexes).Distinct();
            foreach (int index in indexes)
            {
                // Positions are numbered row by row. For example, with 5 reels, position 7 is reel
                // 7 % 5 = 2 and row 7 / 5 = 1.
                var reelIndex = index % Engine.ReelConfig.ReelCount;
                var iconIndex = index / Engine.ReelConfig.ReelCount;
                var drawableIndex = ViewReels[reelIndex][iconIndex];
                if (_bonusIcons.Contains(drawableIndex))
                {
                    animationItem.LinesBatch.Add(new ColoringLine(Color.Yellow, LineModel.GetSymbolBoundLine(index).Line));
                    animationItem.IconsBatch.Add(new IconIndex(reelIndex, iconIndex, drawableIndex, true));
                }
            }
            return animationItem;
        }
    }
}
