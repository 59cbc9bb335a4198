/*
 * Wraps a single-line blink in the sound of one of its symbols. Build plays that sound, runs
 * either the supplied replacement action or the inherited blink sequence, then stops the sound.
 * The main constructor chooses the sound. The shorter constructor passes no line model, renderer
 * or config, and takes an action to run in place of the blink.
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
    ///     Single line blinking action with sounds.
    /// </summary>
    internal class SingleLineSoundBlinkAction : SingleLineBlinkAction
    {
        private readonly AbstractIntervalAction _noSoundAction;

        /// <summary>
        /// Stays null when the item has no icons, or when none of the icons searched has a sound.
        /// </summary>
        protected BaseSoundSceneObject Sound;

        public SingleLineSoundBlinkAction(
            ReelEngine engine,
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            FastString animation,
            AnimationLinesDataItem animationData,
            IEnumerable<int> wildIcons,
            FastString singleAnimName = null)
            : base(engine, winLines, lineModel, lineRenderer, config, animation, animationData, singleAnimName)
        {
            if (animationData.IconsBatch.Count <= 0) return;
            // Except removes both wild indexes and duplicates; for example, drawable indexes [3,
            // 7, 3] with wild [7] give [3]. The first of these with a sound is used. If non-wild
            // icons exist but none of them has a sound, the wild icons are not tried.
            var iconIndexes = animationData.IconsBatch.Select(p => p.DrawableIndex).Except(wildIcons).ToList();
            if (iconIndexes.Count > 0)
            {
                foreach (int iconIndex in iconIndexes)
                {
                    Sound = engine.IconModel.GetIconSound(iconIndex);
                    if (Sound != null) return;
                }
            }
            else
            {
                // Every icon here is wild, so any of them may supply the sound, checked in batch
                // order.
                foreach (var iconIndex in animationData.IconsBatch)
                {
                    Sound = engine.IconModel.GetIconSound(iconIndex.DrawableIndex);
                    if (Sound != null) return;
                }
            }
        }

        public SingleLineSoundBlinkAction(
            ReelEngine engine,
            IEnumerable<Line> winLines, 
            AnimationLinesDataItem animationData, 
            IEnumerable<int> wildIcons, 
            AbstractIntervalAction noSoundAction)
            : this(
                engine,
                winLines, 
                lineModel: null,
                lineRenderer: null, 
                config: null, 
                animation: null,
                animationData: animationData,
                wildIcons: wildIcons)
        {
            _noSoundAction = noSoundAction;
        }

        protected override AbstractIntervalAction Build()
        {
            return new SequenceAction(
                new PlaySoundAction(Sound),
                _noSoundAction ?? Create(), 
                new StopSoundAction(Sound));
        }
    }
}
