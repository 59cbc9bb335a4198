namespace Evtero.Internal.NativeBindings.FreeType
{
    /// <summary>
    /// FreeType pixel modes of a bitmap; the native field is one byte.
    /// </summary>
    internal enum Pixel_Mode : byte
    {
        NONE = 0,
        MONO,
        GRAY,
        GRAY2,
        GRAY4,
        LCD,
        LCD_V,
        BGRA
    }
}
