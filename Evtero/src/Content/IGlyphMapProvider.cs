using System.Collections.Generic;
using Evtero.Graphics;

namespace Evtero.Content
{
	/// <summary>
	/// Reads a glyph map: its glyphs, kerning pairs and metrics, and the name of its texture.
	/// </summary>
	public interface IGlyphMapProvider
	{
		string TextureName { get; }

		Dictionary<char, Glyph> Glyphs { get; }

		Dictionary<int, int> Kernings { get; }

		int Base { get; }

		int LineHeight { get; }
	}
}
