/*
 * Builds the fast-cash win presentation as a single sequence. It stops the start-spin sound,
 * starts the icon animations and their sound, draws the win lines in yellow, blinks them and
 * clears them, then stops the animations and the sound. Each win line adds one icon, taken from
 * its first icon index. The reel count of the visible reels turns that index into a reel and a
 * row.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame.Config;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Color = Evtero.Color;

namespace Plugin.Common.Slot.Slot.Slot77 {
    internal class JekyllsJackpotFastCashLineAnimator {
        private readonly ReelEngine _engine;
        private readonly ILineModel _lineModel;
        private readonly FastString _animationName;
        private readonly IReelsLinesObject _lineRenderer;

        /// <summary>
        /// The lines blink three times unless a subclass overrides this.
        /// </summary>
        protected virtual int BlinkIterations { get { return 3; } }

        public JekyllsJackpotFastCashLineAnimator(ReelEngine engine, ILineModel lineModel, FastString animationName, IReelsLinesObject lineRenderer) {
            _engine = engine;
            _lineModel = lineModel;
            _animationName = animationName;
            _lineRenderer = lineRenderer;
        }

        public AbstractIntervalAction BuildFastCashLineAnimation(List<ReelsEngine.BaseGame.ReelNetAPI.Line> winLines, List<List<int>> viewReels, IReelSoundModel soundModel, ISpinConfig config) {
            var animationData = new AnimationLinesData();

            var animBatch = new AnimationLinesDataItem();
            // Only IconsIndexes[0] of each line is used. It is a flat index laid out row by row:
            // with 5 reels, index 7 gives reel 7 % 5 = 2 and row 7 / 5 = 1.
            foreach (var lineIndex in winLines.Select(line => line.IconsIndexes[0])) {
                animBatch.LinesBatch.Add(new ColoringLine(Color.Yellow, _lineModel.GetSymbolBoundLine(lineIndex).Line));

                var reelIndex = lineIndex % viewReels.Count;
                var row = lineIndex / viewReels.Count;
                var iconIndex = viewReels[reelIndex][row];
                animBatch.IconsBatch.Add(new IconIndex(reelIndex, row, iconIndex, true));
            }
            // Everything goes into one batch, and the helper methods below read only
            // animationData[0].
            animationData.Add(animBatch);

            return BuildLineAnimation(animationData, soundModel, config.BlinkDuration);
        }

        private AbstractIntervalAction StartLineAnimations(AnimationLinesData animationData, float blinkDuration) {
            var actionList = new List<AbstractIntervalAction>();
            // With no lines this step becomes an empty sequence.
            if (animationData[0].LinesBatch.Count > 0) {
                actionList.Add(Line.AddLinesToDraw(_lineRenderer, animationData[0].LinesBatch));
                actionList.Add(Line.Blink(_lineRenderer, blinkDuration, BlinkIterations));
                actionList.Add(Line.ClearLines(_lineRenderer));
            }

            return new SequenceAction(actionList);
        }

        private AbstractIntervalAction StartAnimationOnIcon(AnimationLinesData animationData) {
            var actionList = animationData[0].IconsBatch.Select(iconIndex => Line.StartAnimationOnIcon(_engine, iconIndex.Reel, iconIndex.Line, _animationName)).ToList();
            // One sound is played for the whole batch, picked by the drawable index of its first
            // icon.
            actionList.Add(Sounds.Play(_engine.IconModel.GetIconSound(animationData[0].IconsBatch[0].DrawableIndex)));

            return new ParallelAction(actionList);
        }

        private AbstractIntervalAction StopAnimationOnIcon(AnimationLinesData animationData) {
            var actionList = animationData[0].IconsBatch.Select(iconIndex => Line.StopAnimationOnIcon(_engine, iconIndex.Reel, iconIndex.Line, _animationName)).ToList();
            // Stops the same first-icon sound that StartAnimationOnIcon started.
            actionList.Add(Sounds.Stop(_engine.IconModel.GetIconSound(animationData[0].IconsBatch[0].DrawableIndex)));

            return new ParallelAction(actionList);
        }

        /// <summary>
        /// Starting the icon animations before the line blink and stopping them after it keeps them
        /// running for the whole blink.
        /// </summary>
        private AbstractIntervalAction BuildLineAnimation(AnimationLinesData animationData, IReelSoundModel soundModel, float blinkDuration) {
            return new SequenceAction(new List<AbstractIntervalAction> {
                Sounds.Stop(soundModel.GetStartSpinSound()),
                StartAnimationOnIcon(animationData),
                StartLineAnimations(animationData, blinkDuration),
                StopAnimationOnIcon(animationData)
                });
        }
    }
}
