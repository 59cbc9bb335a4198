/*
 * Glyph encoding identifiers whose integer values must equal the native FreeType constants, since
 * CharMapRec marshals this enum directly.
 */
namespace Evtero.Internal.NativeBindings.FreeType
{
	/// <summary>
	/// Represents glyph encoding type.
	/// </summary>
	public enum Encoding
	{
		ENCODING_NONE = 0,
		ENCODING_MS_SYMBOL = 1937337698,
		ENCODING_UNICODE = 1970170211,
		ENCODING_SJIS = 1936353651,
		ENCODING_GB2312 = 1734484000,
		ENCODING_BIG5 = 1651074869,
		ENCODING_WANSUNG = 2002873971,
		ENCODING_JOHAB = 1785686113,
		/// <summary>
		/// The ENCODING_MS_ names reuse the values of the earlier plain names, so they are aliases;
		/// converting one of those values back to a name may yield either alias.
		/// </summary>
		ENCODING_MS_SJIS = 1936353651,
		ENCODING_MS_GB2312 = 1734484000,
		ENCODING_MS_BIG5 = 1651074869,
		ENCODING_MS_WANSUNG = 2002873971,
		ENCODING_MS_JOHAB = 1785686113,
		ENCODING_ADOBE_STANDARD = 1094995778,
		ENCODING_ADOBE_EXPERT = 1094992453,
		ENCODING_ADOBE_CUSTOM = 1094992451,
		ENCODING_ADOBE_LATIN_1 = 1818326065,
		ENCODING_OLD_LATIN_2 = 1818326066,
		ENCODING_APPLE_ROMAN = 1634889070,
	}
}
