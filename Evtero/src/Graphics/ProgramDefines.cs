using System;

namespace Evtero.Graphics
{
	/// <summary>
	/// The preprocessor switches of the shader programs; a program variant is one combination.
	/// </summary>
	[Flags]
	public enum ProgramDefines : ulong
	{
		None = 0,
		Coloring = 1 << 0,
		Texturing = 1 << 1,
		AlphaTexture = 1 << 2,
		PremultAlpha = 1 << 3,
		Mask = 1 << 4,
		MaskInvert = 1 << 5,
		YuvTexturing = 1 << 6,
		YuvAlpha = 1 << 7,
		ColorOffset = 1 << 8,
		Modulate = 1 << 9,
		Add = 1 << 10,
		Blend = 1 << 11,
		Replace = 1 << 12,
		Brightness = 1 << 13,
		Contrast = 1 << 14,
		Saturation = 1 << 15,
		Hue = 1 << 16
	}
}
