using System.Collections.Generic;

namespace Evtero.Graphics
{
	/// <summary>
	/// A bitmap font: glyphs cut from one texture, kerning between pairs of characters, the
	/// baseline (Base) and the distance between lines (LineHeight). Kernings are keyed by
	/// (first &lt;&lt; 16) | second.
	/// </summary>
	public class GlyphMap
	{
		private readonly Dictionary<char, Glyph> _glyphs;

		private readonly Dictionary<int, int> _kernings;

		public GlyphMap(Texture2D texture, Dictionary<char, Glyph> glyphs, Dictionary<int, int> kernings, int baseLine, int lineHeight)
		{
			Texture = texture;
			_glyphs = glyphs ?? new Dictionary<char, Glyph>();
			_kernings = kernings ?? new Dictionary<int, int>();
			Base = baseLine;
			LineHeight = lineHeight;
		}

		public Texture2D Texture { get; private set; }

		public int Base { get; private set; }

		public int LineHeight { get; private set; }

		/// <summary>
		/// Null for a character the map does not hold.
		/// </summary>
		public Glyph GetGlyph(char c)
		{
			Glyph glyph;
			return _glyphs.TryGetValue(c, out glyph) ? glyph : null;
		}

		public int GetKerning(char first, char second)
		{
			int amount;
			return _kernings.TryGetValue((first << 16) | second, out amount) ? amount : 0;
		}

		/// <summary>
		/// Pen position of each character of one line, from 0, with kerning; characters the map
		/// lacks take no room. The last element is the width of the line.
		/// </summary>
		public float[] LayoutLine(string line)
		{
			float[] positions = new float[line.Length + 1];
			float pen = 0;
			for (int i = 0; i < line.Length; i++)
			{
				if (i > 0)
				{
					pen += GetKerning(line[i - 1], line[i]);
				}
				positions[i] = pen;
				Glyph glyph = GetGlyph(line[i]);
				if (glyph != null)
				{
					pen += glyph.XAdvance;
				}
			}
			positions[line.Length] = pen;
			return positions;
		}
	}
}
