/*
 * Builds the scatter win animation as one series of steps taken from a spin's win lines and view
 * reels. Build first makes the animation item from the first matching scatter win. It then adds
 * the optional spin-sound stop, the win sound wrapped around the all-lines blink, and a
 * single-line step with symbol sound that outlines and animates that item. The protected virtual
 * factory methods let a subclass replace any one step while Build keeps the order.
 */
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
    /// <summary>
    /// Scatter win animation: all lines blink with the win sound, then the scatter symbols are
    /// animated with their own sound.
    /// </summary>
    internal class ScatterLineAction : BaseAnimWinLineAction
    {
        /// <summary>
        /// Used only to stop the spin sound; this action never starts it.
        /// </summary>
        private readonly BaseSoundSceneObject _spinSound;
        /// <summary>
        /// Symbol values compared with the view reel entries to pick which scatter win gets
        /// animated.
        /// </summary>
        protected readonly IEnumerable<int> ScatterIcons;

        public ScatterLineAction(
            ReelEngine engine,
            List<List<int>> viewReels,
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            FastString animation, 
            BaseSoundSceneObject winLinesSound,
            BaseSoundSceneObject spinSound,
            IEnumerable<int> scatterIcons) 
            : base(
                engine,
                winLines,
                viewReels,
                lineModel,
                lineRenderer,
                config,
                winLinesSound,
                animation)
            {
                _spinSound = spinSound;
                ScatterIcons = scatterIcons;
            }

        protected override AbstractIntervalAction Build()
        {
            var actions = new List<AbstractIntervalAction>();
            // The item is built once here and passed to the single-line step, so it reflects the
            // win lines at build time.
            var item = CreateAnimationItem();
            // When every win is a scatter, index 0, the spin sound is stopped first, since no
            // regular line action follows to do it.
            if (WinLines.Count(p => p.LineIndex != 0) == 0)
            {
                actions.Add(CreateStopSoundAction());
            }
            actions.Add(new PlaySoundAction(WinSound));
            actions.Add(AllLinesBlinkAction());
            actions.Add(new StopSoundAction(WinSound));

            // The item's symbols decide the sound of this step; with an empty item that sound
            // stays null.
            actions.Add(CreateSingleLineSoundBlinkAction(item));
            return new SeriesAction(actions);
        }

        protected virtual AbstractIntervalAction CreateStopSoundAction()
        {
            return new StopSoundAction(_spinSound);
        }

        protected virtual AbstractIntervalAction CreateSingleLineSoundBlinkAction(AnimationLinesDataItem animationItem)
        {
            // Passing no wild icons means the sound comes from the first symbol in the item that
            // has one, wild or not.
            return new SingleLineSoundBlinkAction(
                Engine, 
                WinLines, 
                LineModel, 
                LineRenderer, 
                Config, 
                Animation, 
                animationItem,
                new int[0]);
        }

        protected virtual AbstractIntervalAction AllLinesBlinkAction()
        {
            return new AllLinesBlinkAction(Engine, GetColoringLines(), LineRenderer, Config);
        }

        protected virtual AnimationLinesDataItem CreateAnimationItem()
        {
            var animationItem = new AnimationLinesDataItem();
            int reelCount = Engine.ReelConfig.ReelCount;
            // Takes the first scatter win whose first symbol is a scatter icon; other scatter wins
            // are not animated.
            var line = WinLines.FirstOrDefault(p => p.LineIndex == 0 && ScatterIcons.Contains(ViewReels[p.IconsIndexes.First() % reelCount][p.IconsIndexes.First() / reelCount]));
            // With no such win, the item stays empty and the single-line step only blinks.
            if (line != null && line.IconsIndexes != null)
            {
                foreach (int index in line.IconsIndexes)
                {
                    // Each symbol of the chosen win gets its own yellow outline, added in the same
                    // order as its icon entry.
                    animationItem.LinesBatch.Add(new ColoringLine(Color.Yellow, LineModel.GetSymbolBoundLine(index).Line));
                    // Cell indexes run row by row: with 5 reels, index 7 is reel 2, row 1.
                    int reelIndex = index % reelCount;
                    int iconIndex = index / reelCount;
                    int drawableIndex = ViewReels[reelIndex][iconIndex];
                    animationItem.IconsBatch.Add(new IconIndex(reelIndex, iconIndex, drawableIndex, true));
                }    
            }
            return animationItem;
        }
    }
}
