using Evtero.Scene;

namespace Evtero.Graphics
{
	/// <summary>
	/// Lays text of several lines ('\n' ends a line) out in glyphs of a glyph map, LineHeight
	/// apart, each line aligned inside a model's size, and hands the glyph quads to the sprite batch
	/// manager.
	/// </summary>
	public class MultilineTextRenderer
	{
		private string[] _lines = new string[0];

		private float[][] _positions = new float[0][];

		private GlyphMap _glyphMap;

		private string _text = string.Empty;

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

		public HAlignment HorizontalAlignment { get; set; }

		public VAlignment VerticalAlignment { get; set; }

		private void Layout()
		{
			_lines = _text.Split('\n');
			_positions = new float[_lines.Length][];
			for (int i = 0; i < _lines.Length; i++)
			{
				_positions[i] = _glyphMap != null ? _glyphMap.LayoutLine(_lines[i]) : new float[_lines[i].Length + 1];
			}
		}

		/// <summary>
		/// Draws the text into the model's box; returns whether any glyph was drawn.
		/// </summary>
		public bool Draw(SceneObjectModel model, SpriteBatchManager manager)
		{
			if (_glyphMap == null)
			{
				return false;
			}
			Size box = model.Size;
			Vector2D scale = model.WorldScale;
			Color color = model.WorldColor;
			float height = _lines.Length * _glyphMap.LineHeight;
			float top = 0;
			if (VerticalAlignment == VAlignment.Center || VerticalAlignment == VAlignment.Middle)
			{
				top = (box.Height - height) * 0.5f;
			}
			else if (VerticalAlignment == VAlignment.Bottom || VerticalAlignment == VAlignment.Baseline)
			{
				top = box.Height - height;
			}
			bool drawn = false;
			for (int l = 0; l < _lines.Length; l++)
			{
				string line = _lines[l];
				float width = _positions[l][line.Length];
				float left = 0;
				if (HorizontalAlignment == HAlignment.Center || HorizontalAlignment == HAlignment.Middle)
				{
					left = (box.Width - width) * 0.5f;
				}
				else if (HorizontalAlignment == HAlignment.Right)
				{
					left = box.Width - width;
				}
				for (int i = 0; i < line.Length; i++)
				{
					Glyph glyph = _glyphMap.GetGlyph(line[i]);
					if (glyph == null || glyph.Source.Width == 0)
					{
						continue;
					}
					Vector2D world = model.TransformLocalToWorld(new Vector2D(left + _positions[l][i] + glyph.Offset.X, top + l * _glyphMap.LineHeight + glyph.Offset.Y));
					manager.Draw(_glyphMap.Texture, new RectangleF(world.X, world.Y, glyph.Source.Width * scale.X, glyph.Source.Height * scale.Y), glyph.Source, color);
					drawn = true;
				}
			}
			return drawn;
		}
	}
}
