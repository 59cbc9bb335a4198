/*
 * Draws a rectangular outline of a given line width as one textured strip. The frame and line
 * width are turned into a 2×5 grid of outer and inner corner points. The grid is rebuilt only on
 * the next draw after the frame or width changes. Each draw passes that grid to the sprite batch
 * with the sprite's current frame, the parent object's position and origin, and a matrix built
 * from the parent's rotation and scale.
 */
using System;
using Evtero;
using Evtero.Graphics;
using Evtero.Scene;

namespace Plugin
{
    public class Square
    {
        /// <summary>
        /// Outline rectangle; the stroke straddles its edges, reaching half the line width to each
        /// side.
        /// </summary>
        private RectangleF m_frame;
        private Color m_color;

        private Sprite m_sprite;
        private float m_width;

        /// <summary>
        /// Set when the frame or line width changes, so draw rebuilds m_linesGrid before using it;
        /// it starts true so the first draw builds the grid.
        /// </summary>
        private bool m_dirty;
        /// <summary>
        /// Row 0 holds outer corners and row 1 inner corners; the five columns go through the
        /// corners (X,Y), (X+W,Y), (X+W,Y+H), (X,Y+H) and repeat the first to close the loop.
        /// </summary>
        Vector2D[,] m_linesGrid;
        private static double m_radiansToDegrees = 180.0 / System.Math.PI;
        
        public RectangleF Frame
        {
            get
            {
                return m_frame;
            }
            set 
            {
                m_frame = value;
                m_dirty = true;
            }
        }

        public Color Color
        {
            get
            {
                return m_color;
            }
            // The dirty flag is not set here: the colour goes straight to each draw call and is
            // not part of the grid.
            set
            {
                m_color = value;
            }
        }

        public float LineWidth
        {
            get
            {
                return m_width;
            }
            set
            {
                m_width = value;
                m_dirty = true;
            }
        }

        public Square(Sprite sprite, RectangleF frame, Color color, float lineWidth)
        {
            m_sprite = sprite;
            m_frame = frame;
            m_color = color;
            m_width = lineWidth;
            m_dirty = true;
        }

        /// <summary>
        /// Rebuilds the grid from m_frame and m_width. Example: frame (10, 20, 100, 50) and width 4
        /// give half 2, so column 0 is (8, 18) outside and (12, 22) inside, and column 1 is (112,
        /// 18) and (108, 22).
        /// </summary>
        public void calculate()
        {
            m_linesGrid = new Vector2D[2, 5];
            float half_width = m_width * 0.5f;

            // 0, 0
            m_linesGrid[0, 0] = new Vector2D(m_frame.X - half_width, m_frame.Y - half_width);
            m_linesGrid[1, 0] = new Vector2D(m_frame.X + half_width, m_frame.Y + half_width);

            // 1, 0
            m_linesGrid[0, 1] = new Vector2D(m_frame.X + m_frame.Width + half_width, m_frame.Y - half_width);
            m_linesGrid[1, 1] = new Vector2D(m_frame.X + m_frame.Width - half_width, m_frame.Y + half_width);

            // 2, 0
            m_linesGrid[0, 2] = new Vector2D(m_frame.X + m_frame.Width + half_width, m_frame.Y + m_frame.Height + half_width);
            m_linesGrid[1, 2] = new Vector2D(m_frame.X + m_frame.Width - half_width, m_frame.Y + m_frame.Height - half_width);

            // 3, 0
            m_linesGrid[0, 3] = new Vector2D(m_frame.X - half_width, m_frame.Y + m_frame.Height + half_width);
            m_linesGrid[1, 3] = new Vector2D(m_frame.X + half_width, m_frame.Y + m_frame.Height - half_width);

            // 4, 0
            m_linesGrid[0, 4] = new Vector2D(m_frame.X - half_width, m_frame.Y - half_width);
            m_linesGrid[1, 4] = new Vector2D(m_frame.X + half_width, m_frame.Y + half_width);
        }

        public void draw(SceneObjectModel relative, ISpriteBatchDrawer batch)
        {
            // Lazy rebuild: several frame or width changes between draws cost one calculate.
            if (m_dirty)
            {
                calculate();
                m_dirty = false;
            }

            SpriteFrameSheet sheet = m_sprite.SpriteFrameSheet;

            // Rotation comes first, then the parent's scale is applied to it; angle and scale both
            // come from the parent model, not from this square.
            Matrix2D mat = Matrix2D.CreateRotation(relative.Angle);
            Matrix2D.Scale(ref mat, relative.Scale.X, relative.Scale.Y);
            
            // The source rectangle is that of the sprite frame at index m_sprite.Frame in the
            // sheet.
            batch.Draw(sheet.Texture, relative.WorldPosition, m_linesGrid, sheet.GetFrames()[m_sprite.Frame].SourceRectangle, relative.Origin, mat, m_color);
        }
    }
}
