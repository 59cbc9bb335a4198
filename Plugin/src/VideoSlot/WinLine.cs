/*
 * Draws one payline as a line plus outlined squares around its icons, and starts or stops video
 * icons along it. DrawMode chooses the output. Line draws only the line, and Videos draws nothing
 * here but lets videos play. All draws everything, using the stencil buffer to mask the line out
 * of the squares' interiors.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Scene;

namespace Plugin.VideoSlot
{
    public class WinLine
    {
        public enum DrawMode { Line, Videos, All }
        public bool IsVisible { get; set; }

        /// <summary>
        /// Icons and squares must be non-null because m_visible is sized from icons and Draw and
        /// SetColor loop over squares; icon flags start true while IsVisible starts false.
        /// </summary>
        public WinLine(Sprite sprite, Line line, Square[] squares, IDrawableIcon[] icons)
        {
            m_sprite = sprite;
            m_line = line;
            m_squares = squares;
            m_icons = icons;
            m_visible = new bool[m_icons.Length];

            for (int v = 0; v < m_visible.Length; v++)
            {
                m_visible[v] = true;
            }

            IsVisible = false;
        }

        public void SetIconsVisible(bool visible)
        {
            for (int v = 0; v < m_visible.Length; v++)
            {
                m_visible[v] = visible;
            }
        }

        /// <summary>
        /// Matches by icon X and Y rather than index; null entries are skipped, and every icon at
        /// that cell changes.
        /// </summary>
        public void SetIconVisible(int x, int y, bool visible)
        {
            for (int v = 0; v < m_icons.Length; v++)
            {
                var icon = m_icons[v];
                if (icon != null && icon.X == x && icon.Y == y)
                    m_visible[v] = visible;
            }
        }

        public void SetDrawMode(DrawMode mode)
        {
            m_drawMode = mode;
        }

        /// <summary>
        /// Line mode plays no videos; only entries that are IconVideo are started.
        /// </summary>
        public void StartVideo()
        {
            if (m_drawMode == DrawMode.Line)
                return;

            for (int v = 0; v < m_icons.Length; v++)
            {
                var video = m_icons[v] as IconVideo;
                if (video != null) video.Start();
            }
        }

        /// <summary>
        /// Mirrors StartVideo: nothing in Line mode, otherwise every IconVideo entry is stopped.
        /// </summary>
        public void StopVideo()
        {
            if (m_drawMode == DrawMode.Line)
                return;

            for (int v = 0; v < m_icons.Length; v++)
            {
                var video = m_icons[v] as IconVideo;
                if (video != null) video.Stop();
            }
        }

        public void Draw(SceneObjectModel relative, SpriteBatchManager batchManager, Effect effect)
        {
            // First pass fills each square's interior with stencil reference 1 using the
            // DisabledWriteMaskNone blend state.
            if (m_drawMode == DrawMode.All && m_line != null)
            {
                batchManager.PushStates(null, batchManager.RenderSupport.BlendStatesManager.DisabledWriteMaskNone, null, null,
                    batchManager.RenderSupport.StencilStatesManager.AlwaysReplaceRefOne);
                m_sprite.DimensionSource = DimensionSource.Frame;
                for (var s = 0; s < m_squares.Length; s++)
                {
                    var square = m_squares[s];
                    var frame = square.Frame;

                    // Shrinks by half the line width per side, e.g. frame 100x100 at (10,10) with
                    // width 4 becomes 96x96 at (12,12).
                    frame.X += square.LineWidth * 0.5f;
                    frame.Y += square.LineWidth * 0.5f;
                    frame.Width -= square.LineWidth;
                    frame.Height -= square.LineWidth;

                    m_sprite.Draw(
                        new Vector2D(frame.X, frame.Y) + relative.WorldPosition,
                        Vector2D.Zero,
                        0.0f,
                        Vector2D.One,
                        Color.White,
                        new Size((int) frame.Width, (int) frame.Height),
                        batchManager);
                }

                batchManager.PopStates();
            }

            if (m_line != null && m_drawMode != DrawMode.Videos)
            {
                // In All mode the line draws only where the stencil is not 1, so it is hidden
                // inside the squares; in Line mode the stencil is off.
                batchManager.PushStates(effect, batchManager.RenderSupport.BlendStatesManager.NonPremultAlphaBlend, null, null,
                    m_drawMode == DrawMode.All
                        ? batchManager.RenderSupport.StencilStatesManager.NotEqualKeepRefOne
                        : batchManager.RenderSupport.StencilStatesManager.Disabled);

                m_line.Draw(relative, batchManager);

                batchManager.PopStates();
            }

            // Outlines go last with the stencil disabled, so they sit over the line.
            if (m_drawMode == DrawMode.All)
            {
                batchManager.PushStates(effect, batchManager.RenderSupport.BlendStatesManager.NonPremultAlphaBlend, null, null,
                    batchManager.RenderSupport.StencilStatesManager.Disabled);

                for (var i = 0; i < m_squares.Length; i++)
                {
                    m_squares[i].draw(relative, batchManager);
                }

                batchManager.PopStates();
            }
        }

        /// <summary>
        /// Colors the line, if any, and every square alike.
        /// </summary>
        public void SetColor(Color color)
        {
            if (m_line != null)
                m_line.Color = color;

            for (var s = 0; s < m_squares.Length; s++)
            {
                m_squares[s].Color = color;
            }
        }

        /// <summary>
        /// All until SetDrawMode changes it.
        /// </summary>
        DrawMode m_drawMode = DrawMode.All;
        readonly Sprite m_sprite;
        readonly Line m_line;
        readonly Square[] m_squares;
        readonly IDrawableIcon[] m_icons;
        /// <summary>
        /// Per-icon visibility flags, parallel to m_icons.
        /// </summary>
        readonly bool[] m_visible;
    }
}
