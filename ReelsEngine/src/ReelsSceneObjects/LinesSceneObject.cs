using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using ReelsEngine.Lines;

namespace ReelsEngine.ReelsSceneObjects
{
    /// <summary>
    /// Holds the win lines to draw with the line texture. Drawing polylines is the graphics
    /// device's part, which has no renderer here, so this object only keeps the lines.
    /// </summary>
    public class LinesSceneObject : SceneObject, IReelsLinesObject
    {
        private readonly List<ColoringLine> _drawableLines = new List<ColoringLine>();

        public LinesSceneObject(Game game, IContentManager contentManager, string lineTexture) : base(game, contentManager)
        {
            LineTexture = lineTexture;
        }

        public string LineTexture { get; private set; }

        public List<ColoringLine> DrawableLines
        {
            get { return _drawableLines; }
        }

        public AbstractIntervalAction AddLinesToDraw(IEnumerable<ColoringLine> lines)
        {
            return new FuncAction(() => _drawableLines.AddRange(lines));
        }

        public AbstractIntervalAction ClearLines()
        {
            return new FuncAction(() => _drawableLines.Clear());
        }
    }
}
