/*
 * Handles the free-spin win presentation. With no win lines it only waits the configured no-win
 * delay. Otherwise it plays the win sound, blinks all win lines together, then stops the sound,
 * with no per-line step.
 */
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.Actions.Sounds;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Actions.Lines
{
    internal class FreeSpinLineAction : BaseWinLineAction
    {
        public FreeSpinLineAction(
            ReelEngine engine,
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            BaseSoundSceneObject winSound)
            : base(engine, winLines, lineModel, lineRenderer, config, winSound)
        {
        }

        protected override AbstractIntervalAction Build()
        {
            // Returning a delay instead of nothing keeps a no-win result taking Config.NoWinDelay.
            if (WinLines.Length == 0)
            {
                return new DelayAction(Config.NoWinDelay);
            }
            var lines = GetColoringLines();

            return new SequenceAction(
                new PlaySoundAction(WinSound),
                AllLineBlinkAction(lines),
                new StopSoundAction(WinSound));
        }

        /// <summary>
        /// Subclasses can override this to supply a different all-lines effect.
        /// </summary>
        protected virtual AbstractIntervalAction AllLineBlinkAction(IEnumerable<ColoringLine> lines)
        {
            return new AllLinesBlinkAction(Engine, lines, LineRenderer, Config);
        }
    }
}
