/*
 * Base for actions that show winning lines. It copies the win lines into an array when constructed
 * and turns them into coloring lines through LineModel for drawing.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Actions.Lines
{
    internal abstract class BaseWinLineAction : BaseLineAction
    {
        /// <summary>
        /// This field is public and writable, so it can be replaced after construction;
        /// GetColoringLines reads whatever it holds when called.
        /// </summary>
        public Line[] WinLines;
        public ILineModel LineModel;

        public BaseSoundSceneObject WinSound { get; private set; }

        protected BaseWinLineAction(ReelEngine engine, IEnumerable<Line> winLines,
                                    ILineModel lineModel, IReelsLinesObject lineRenderer,
                                    ISpinConfig config, BaseSoundSceneObject winSound)
            : base(engine, lineRenderer, config)
        {
            WinSound = winSound;
            // ToArray takes a snapshot, so later changes to the source sequence do not reach
            // WinLines, and AutoSpinLineAction can test Length directly.
            WinLines = winLines.ToArray();
            LineModel = lineModel;
        }

        protected virtual IEnumerable<ColoringLine> GetColoringLines()
        {
            // Line index 0 is dropped; the other indices are 1-based into LineModel, so 3 fetches
            // line 2.
            return WinLines.Where(line => line.LineIndex != 0).Select(
                    line => LineModel.GetLine(line.LineIndex - 1)).ToList();
        }
    }
}
