/*
 * Decodes a PNG row by row into a top-down byte array with four bytes (R, G, B, A) per pixel, then
 * optionally resizes it. Indexed rows are first expanded through the palette, and the transparency
 * chunk if there is one, to RGB or RGBA. Other rows are read as raw samples, unpacked when several
 * share a byte, and narrowed to 8 bits. Grey becomes equal R, G and B, and a missing alpha becomes
 * 255.
 */
using System.IO;
using Evtero.Graphics;
using Hjg.Pngcs;
using Hjg.Pngcs.Chunks;

namespace Evtero.Content
{
	/// <summary>
	/// Decodes PNG streams into 8-bit RGBA images. With ImageOption.Scale the image is resampled
	/// (nearest pixel) to OutWidth x OutHeight.
	/// </summary>
	public class PngImageProvider : IImageProvider
	{
		public Image Decode(Stream stream)
		{
			return Decode(stream, null);
		}

		public Image Decode(Stream stream, ImageOption option)
		{
			PngReader png = new PngReader(stream);
			// The caller owns the stream, so the reader must not close it.
			png.ShouldCloseStream = false;
			ImageInfo info = png.ImgInfo;
			byte[] pixels = new byte[info.Cols * info.Rows * 4];
			PngChunkPLTE palette = info.Indexed ? png.GetMetadata().GetPLTE() : null;
			PngChunkTRNS transparency = info.Indexed ? png.GetMetadata().GetTRNS() : null;
			int[] rgb = null;
			for (int row = 0; row < info.Rows; row++)
			{
				ImageLine line = png.ReadRowInt(row);
				if (palette != null)
				{
					// The rgb buffer is passed back in so that each row reuses it.
					rgb = ImageLineHelper.Palette2rgb(line, palette, transparency, rgb);
				}
				int channels = palette != null ? (transparency != null ? 4 : 3) : info.Channels;
				int[] samples = palette != null ? rgb : line.Scanline;
				// Samples of 16-bit images keep their high byte; 1 to 4-bit grey is spread to 0..255.
				int shift = (palette == null && info.BitDepth == 16) ? 8 : 0;
				// For 2-bit grey, 255 / 3 = 85, so sample 3 becomes 255.
				int scale = (palette == null && info.BitDepth < 8) ? 255 / ((1 << info.BitDepth) - 1) : 1;
				if (palette == null && info.Packed)
				{
					samples = ImageLineHelper.Unpack(info, samples, null, false);
				}
				for (int col = 0; col < info.Cols; col++)
				{
					int s = col * channels;
					// The destination offset: row 2, col 3 in a 10-wide image gives (2 * 10 + 3) *
					// 4 = 92.
					int p = (row * info.Cols + col) * 4;
					if (channels >= 3)
					{
						pixels[p] = (byte)(samples[s] >> shift);
						pixels[p + 1] = (byte)(samples[s + 1] >> shift);
						pixels[p + 2] = (byte)(samples[s + 2] >> shift);
						pixels[p + 3] = channels == 4 ? (byte)(samples[s + 3] >> shift) : (byte)255;
					}
					else
					{
						byte grey = (byte)((samples[s] >> shift) * scale);
						pixels[p] = grey;
						pixels[p + 1] = grey;
						pixels[p + 2] = grey;
						pixels[p + 3] = channels == 2 ? (byte)(samples[s + 1] >> shift) : (byte)255;
					}
				}
			}
			png.End();
			Image image = new Image(info.Cols, info.Rows, pixels);
			if (option != null && option.Scale && option.OutWidth > 0 && option.OutHeight > 0)
			{
				image = image.Resize(option.OutWidth, option.OutHeight);
			}
			return image;
		}
	}
}
