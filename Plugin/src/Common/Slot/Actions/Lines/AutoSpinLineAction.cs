/*
 * Runs the auto-spin win presentation. When there are wins it starts the win sound, blinks every
 * winning line once with fade, and then stops the sound. The lines to draw come from
 * GetColoringLines in BaseWinLineAction.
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
    internal class AutoSpinLineAction : BaseWinLineAction
    {
        public AutoSpinLineAction(ReelEngine engine, IEnumerable<Line> winLines,
                                  ILineModel lineModel, IReelsLinesObject lineRenderer,
                                  ISpinConfig config, BaseSoundSceneObject winSound)
            : base(engine, winLines, lineModel, lineRenderer, config, winSound)
        {
        }

        protected override AbstractIntervalAction Build()
        {
            // With no wins it only waits NoWinDelay, and no sound is played.
            if (WinLines.Length == 0)
            {
                return new DelayAction(Config.NoWinDelay);
            }

            // The stop-sound step comes after the blink step, so the win sound covers the whole
            // blink.
            return new SequenceAction(new PlaySoundAction(WinSound), this.AllLineBlinkAction(true),
                                      new StopSoundAction(WinSound));
        }

        /// <summary>
        /// This is virtual so a subclass can swap in a different blink action; Build always passes
        /// true for fade.
        /// </summary>
        protected virtual AbstractIntervalAction AllLineBlinkAction(bool fade)
        {
            // GetColoringLines runs when this is called, so entries with line index 0 are already
            // left out of the lines given to the blink.
            return new AutoSpinAllLinesBlinkAction(Engine, GetColoringLines(),
                                                                      LineRenderer, Config, fade);
        }

    }
}
