/*
 * Removes every drawn line from the renderer inside one function action, first resetting each
 * line's alpha to fully opaque.
 */
using Evtero;
using Evtero.Actions;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Actions.Lines
{
    public class ClearLinesAction : BaseAction
    {
        private readonly IReelsLinesObject _lineRenderer; 

        public ClearLinesAction(
            IReelsLinesObject lineRenderer)
            {
                _lineRenderer = lineRenderer;
            }

        protected override AbstractIntervalAction Build()
        {
            return new FuncAction(
                () =>
                    {
                        foreach (var line in _lineRenderer.DrawableLines)
                        {
                            // A blink leaves alpha at whatever step it last reached. Restoring 255
                            // means a line object that is drawn again later does not start out
                            // faded.
                            var color = line.Color;
                            line.Color = new Color(color.R, color.G, color.B, 255);
                        }
                        _lineRenderer.DrawableLines.Clear();
                    },
                true
                );
        }
    }
}
