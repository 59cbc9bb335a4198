/*
 * Splits text into wrapped lines and draws them glyph by glyph into a model's box. Lines caches
 * the layout and reruns Layout only when the requested width differs from the last one. Setting
 * Text resets the cached width, so the next request lays the text out again. Draw asks for lines
 * at the model's width, shifts the block vertically and each line horizontally by the alignments,
 * and maps each glyph's local position into world space. Without a GlyphMap nothing is measured or
 * drawn.
 */
using System.Collections.Generic;
using Evtero.Graphics;

namespace Evtero.Scene
{
    /// <summary>
    /// Lays text out in lines of a glyph map: at each line break, and wherever a word would pass
    /// the box's width. Each line is aligned on its own; the block is aligned in the box.
    /// </summary>
    public class MultilineTextRenderer
    {
        private readonly List<string> _lines = new List<string>();
        private string _text = string.Empty;
        /// <summary>
        /// -1 marks the layout as stale; Lines compares this with the requested width.
        /// </summary>
        private int _layoutWidth = -1;

        public MultilineTextRenderer()
        {
            HorizontalAlignment = HAlignment.Left;
            VerticalAlignment = VAlignment.Top;
        }

        public GlyphMap GlyphMap { get; set; }

        public string Text
        {
            get { return _text; }
            set
            {
                // Null is stored as empty, so Layout and Draw can use _text without checks.
                _text = value ?? string.Empty;
                _layoutWidth = -1;
            }
        }

        public HAlignment HorizontalAlignment { get; set; }

        public VAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// The lines of the text for a box of the given width.
        /// </summary>
        public IList<string> Lines(int width)
        {
            if (_layoutWidth != width)
            {
                Layout(width);
            }
            return _lines;
        }

        private float Width(string line)
        {
            // The entry at index line.Length of the laid-out positions is read as the whole line's
            // width. Without a glyph map every line measures 0, so nothing wraps.
            return GlyphMap != null ? GlyphMap.LayoutLine(line)[line.Length] : 0;
        }

        private void Layout(int width)
        {
            _lines.Clear();
            _layoutWidth = width;
            foreach (var paragraph in _text.Replace("\r\n", "\n").Split('\n'))
            {
                var line = string.Empty;
                foreach (var word in paragraph.Split(' '))
                {
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    // A break is taken only when the line already holds text, so a word wider than
                    // the box stays alone on its line. A width of 0 or less turns wrapping off.
                    // Example: width 50 with "aa bb" measuring 60 pushes "aa" and starts the next
                    // line with "bb".
                    if (line.Length > 0 && width > 0 && Width(candidate) > width)
                    {
                        _lines.Add(line);
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                }
                // Each paragraph adds at least one line, so two breaks in a row give an empty
                // line.
                _lines.Add(line);
            }
        }

        /// <summary>
        /// Draws the lines into the model's box; returns whether any glyph was drawn.
        /// </summary>
        public bool Draw(SceneObjectModel model, SpriteBatchManager manager)
        {
            if (GlyphMap == null || _text.Length == 0)
            {
                return false;
            }
            var box = model.Size;
            var lines = Lines(box.Width);
            float blockHeight = lines.Count * GlyphMap.LineHeight;
            float top = 0;
            if (VerticalAlignment == VAlignment.Center || VerticalAlignment == VAlignment.Middle)
            {
                // Center and Middle both centre the block; a box height of 100 with 3 lines of
                // height 20 gives top 20.
                top = (box.Height - blockHeight) * 0.5f;
            }
            else if (VerticalAlignment == VAlignment.Bottom)
            {
                top = box.Height - blockHeight;
            }
            var scale = model.WorldScale;
            var color = model.WorldColor;
            bool drawn = false;
            for (int l = 0; l < lines.Count; l++)
            {
                var line = lines[l];
                var positions = GlyphMap.LayoutLine(line);
                float left = 0;
                if (HorizontalAlignment == HAlignment.Center || HorizontalAlignment == HAlignment.Middle)
                {
                    // Each line is aligned on its own, using its own measured width against the
                    // box width.
                    left = (box.Width - positions[line.Length]) * 0.5f;
                }
                else if (HorizontalAlignment == HAlignment.Right)
                {
                    left = box.Width - positions[line.Length];
                }
                for (int i = 0; i < line.Length; i++)
                {
                    var glyph = GlyphMap.GetGlyph(line[i]);
                    // Glyphs missing from the map, or with a zero-width source, are not drawn, yet
                    // the next glyph's position still comes from the line layout.
                    if (glyph == null || glyph.Source.Width == 0)
                    {
                        continue;
                    }
                    var world = model.TransformLocalToWorld(new Vector2D(left + positions[i] + glyph.Offset.X,
                        top + l * GlyphMap.LineHeight + glyph.Offset.Y));
                    // The position goes through the model's transform, while the size is the
                    // glyph's source size times the world scale.
                    manager.Draw(GlyphMap.Texture,
                        new RectangleF(world.X, world.Y, glyph.Source.Width * scale.X, glyph.Source.Height * scale.Y),
                        glyph.Source, color);
                    drawn = true;
                }
            }
            return drawn;
        }
    }
}
