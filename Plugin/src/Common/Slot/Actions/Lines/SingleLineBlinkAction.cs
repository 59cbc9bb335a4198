/*
 * Plays one win line's presentation as a single sequence. It starts the animation on each icon
 * marked animated, adds the item's lines to the renderer and blinks them. It then stops the icon
 * animations and clears all lines. The blink is wrapped in a TimedAction set to the longest
 * duration of the named animation among those icons, or runs alone when no icon has that
 * animation. Skip ends the action.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.Actions.Skip;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Actions.Lines
{
    /// <summary>
    ///     Creates actions for simple animation of one line.
    /// </summary>
    internal class SingleLineBlinkAction : BaseAnimWinLineAction, ISkippableAction
    {
        private readonly AnimationLinesDataItem _animationData;
        private readonly FastString _singleAnimName;

        public SingleLineBlinkAction(
            ReelEngine engine,
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            FastString animation,
            AnimationLinesDataItem animationData,
            FastString singleAnimName = null)
            : base(engine, winLines, lineModel, lineRenderer, config, animation)
        {
            _animationData = animationData;
            // A null name becomes an empty string, so the lookup in sceneObject.Actions always
            // receives a key.
            _singleAnimName = singleAnimName ?? (FastString)string.Empty;
        }

        protected override AbstractIntervalAction Build()
        {
            return Create();
        }

        /// <summary>
        ///     Creates AbstractIntervalAction;
        /// </summary>
        protected AbstractIntervalAction Create()
        {
            var seriesActions = new List<AbstractIntervalAction>();
            var unSeriesActions = new List<AbstractIntervalAction>();

            // This stays 0 when no icon defines the named animation, which selects the plain blink
            // below.
            float maxAnimationDuration = 0;

            var blinkAction = new LineBlinkAction(LineRenderer, Config.BlinkDuration, Config.BlinkIterations, false);

            // process animation batch
            for (int i = 0; i < _animationData.IconsBatch.Count; i++)
            {
                var indexData = _animationData.IconsBatch[i];
                if (indexData.IsAnimated)
                {
                    var sceneObject = Engine.IconModel.Icon(indexData.DrawableIndex);

                    AbstractIntervalAction animationAction;
                    // An icon with no scene object, or without this animation, is still started
                    // and stopped; it just does not affect the blink length.
                    if (sceneObject != null && sceneObject.Actions.TryGetValue(_singleAnimName, out animationAction) && animationAction.Duration > maxAnimationDuration)
                    {
                        maxAnimationDuration = animationAction.Duration;
                    }
                    seriesActions.Add(StartAnimationOnIcon(indexData.Reel, indexData.Line));
                    unSeriesActions.Add(StopAnimationOnIcon(indexData.Reel, indexData.Line));
                }
            }

            // process blinking batch
            seriesActions.Add(AddDrawableLines(_animationData.LinesBatch));
            seriesActions.Add(maxAnimationDuration > 0 ? new TimedAction(blinkAction, maxAnimationDuration) : blinkAction); 
            seriesActions.AddRange(unSeriesActions);
            // ClearLinesAction also restores full alpha before removing the lines, undoing
            // whatever value the blink last set.
            seriesActions.Add(new ClearLinesAction(LineRenderer));
            return new SequenceAction(seriesActions);
        }

        public void Skip()
        {
            End();
        }
    }
}
