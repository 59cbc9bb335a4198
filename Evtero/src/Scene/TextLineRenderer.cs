using Evtero.Graphics;

namespace Evtero.Scene
{
    /// <summary>
    /// Lays a line of text out in glyphs of a glyph map, aligned inside a model's size, and hands
    /// the glyph quads to the sprite batch manager.
    /// </summary>
    public class TextLineRenderer
    {
        private string _text = string.Empty;
        private GlyphMap _glyphMap;
        private float[] _positions = new float[1];
        private Rectangle _textBounds;

        public TextLineRenderer()
        {
            Clip = true;
            HorizontalAlignment = HAlignment.Left;
            VerticalAlignment = VAlignment.Top;
            DimensionSource = DimensionSource.None;
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                Layout();
            }
        }

        public GlyphMap GlyphMap
        {
            get { return _glyphMap; }
            set
            {
                _glyphMap = value;
                Layout();
            }
        }

        /// <summary>
        /// Size of the laid-out text (at scale 1), at the origin.
        /// </summary>
        public Rectangle TextBounds
        {
            get { return _textBounds; }
        }

        /// <summary>
        /// When set, glyphs falling outside the model's size are not drawn.
        /// </summary>
        public bool Clip { get; set; }

        public HAlignment HorizontalAlignment { get; set; }

        public VAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// Bounds: the model takes the size of the text; otherwise the model's size is kept.
        /// </summary>
        public DimensionSource DimensionSource { get; set; }

        public DimensionSourceScale DimensionSourceScale { get; set; }

        private void Layout()
        {
            if (_glyphMap == null)
            {
                _positions = new float[_text.Length + 1];
                _textBounds = Rectangle.Empty;
                return;
            }
            _positions = _glyphMap.LayoutLine(_text);
            _textBounds = new Rectangle(0, 0, (int)System.Math.Ceiling(_positions[_text.Length]), _glyphMap.LineHeight);
        }

        /// <summary>
        /// Where the text starts inside a box of the given size.
        /// </summary>
        public Vector2D TextOffset(Size box)
        {
            float x = 0, y = 0;
            switch (HorizontalAlignment)
            {
                case HAlignment.Center:
                case HAlignment.Middle:
                    x = (box.Width - _textBounds.Width) * 0.5f;
                    break;
                case HAlignment.Right:
                    x = box.Width - _textBounds.Width;
                    break;
            }
            switch (VerticalAlignment)
            {
                case VAlignment.Center:
                case VAlignment.Middle:
                    y = (box.Height - _textBounds.Height) * 0.5f;
                    break;
                case VAlignment.Bottom:
                    y = box.Height - _textBounds.Height;
                    break;
                case VAlignment.Baseline:
                    y = box.Height - (_glyphMap != null ? _glyphMap.Base : 0);
                    break;
            }
            return new Vector2D(x, y);
        }

        /// <summary>
        /// Draws the text into a box of that size placed in world space as given.
        /// </summary>
        public bool Draw(Vector2D position, Vector2D origin, float angle, Vector2D scale, Color color, Size size, SpriteBatchManager manager)
        {
            var model = new SceneObjectModel
            {
                Position = position,
                Origin = origin,
                Angle = angle,
                Scale = scale,
                Color = color,
                Size = size
            };
            return Draw(model, manager);
        }

        /// <summary>
        /// Draws the text into the model's box; returns whether any glyph was drawn.
        /// </summary>
        public bool Draw(SceneObjectModel model, SpriteBatchManager manager)
        {
            if (_glyphMap == null || _text.Length == 0)
            {
                return false;
            }
            if (DimensionSource == DimensionSource.Bounds)
            {
                model.Size = _textBounds.Size;
            }
            var box = model.Size;
            var offset = TextOffset(box);
            var scale = model.WorldScale;
            var color = model.WorldColor;
            bool drawn = false;
            for (int i = 0; i < _text.Length; i++)
            {
                var glyph = _glyphMap.GetGlyph(_text[i]);
                if (glyph == null || glyph.Source.Width == 0)
                {
                    continue;
                }
                float x = offset.X + _positions[i] + glyph.Offset.X;
                float y = offset.Y + glyph.Offset.Y;
                if (Clip && (x < 0 || y < 0 || x + glyph.Source.Width > box.Width || y + glyph.Source.Height > box.Height))
                {
                    continue;
                }
                var world = model.TransformLocalToWorld(new Vector2D(x, y));
                manager.Draw(_glyphMap.Texture,
                    new RectangleF(world.X, world.Y, glyph.Source.Width * scale.X, glyph.Source.Height * scale.Y),
                    glyph.Source, color);
                drawn = true;
            }
            return drawn;
        }
    }
}
