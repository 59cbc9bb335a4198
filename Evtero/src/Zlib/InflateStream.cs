/*
 * Decompresses an underlying stream through native zlib as a forward-only, read-only stream.
 * Compressed bytes are read in 4096-byte chunks into internalBuffer. Between Read calls, zStream
 * keeps the count of unconsumed input and internalBufferPos records where that input begins, so
 * each Read can point zlib back at it. Dispose and the finalizer call InflateEnd; the wrapped
 * stream is not disposed here.
 */
using Evtero.Internal.NativeBindings.ZLib;
using System;
using System.IO;

namespace Evtero.Zlib
{
	public class InflateStream : Stream
	{
		private readonly Stream inStream;

		private const int DefaultBufferSize = 4096;

		private readonly byte[] internalBuffer;

		private ZStream zStream;

		private int internalBufferPos;

		public InflateStream(Stream stream, WindowBits windowBits = WindowBits.ZLib)
		{
			inStream = stream;
			zStream = default(ZStream);
			this.internalBuffer = new byte[DefaultBufferSize];
			// windowBits selects the header format passed to InflateInit; a failed init throws
			// with zlib's message.
			ReturnCode returnCode = ZLib.InflateInit(ref this.zStream, windowBits);
			if (returnCode != ReturnCode.Ok)
			{
				throw new Exception("Error during initialization ZLib: " + ZLib.GetErrorMessage(returnCode));
			}
		}

		~InflateStream()
		{
			Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
			ZLib.InflateEnd(ref this.zStream);
			base.Dispose(disposing);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int bytesRead = 0;
			using (IntPtrArray outputPointers = new IntPtrArray(buffer))
			{
				using (IntPtrArray inputPointers = new IntPtrArray(this.internalBuffer))
				{
					// The input and output pointers are set afresh on each call from
					// internalBufferPos and offset, while avail_in carries over from the previous
					// call.
					this.zStream.next_in = inputPointers[this.internalBufferPos];
					this.zStream.next_out = outputPointers[offset];
					this.zStream.avail_out = (uint)count;
					while (this.zStream.avail_out != 0)
					{
						if (this.zStream.avail_in == 0)
						{
							this.internalBufferPos = 0;
							this.zStream.next_in = inputPointers;
							// A zero-byte read means the source is exhausted; Read then returns
							// what it has produced so far, which is 0 at the end of the data.
							this.zStream.avail_in = (uint)this.inStream.Read(this.internalBuffer, 0, DefaultBufferSize);
							if (this.zStream.avail_in == 0)
							{
								break;
							}
						}
						uint avail_in = this.zStream.avail_in;
						uint avail_out = this.zStream.avail_out;
						ReturnCode returnCode = ZLib.Inflate(ref this.zStream, FlushType.NoFlush);
						// Progress is measured as before minus after: if avail_in drops from 4096
						// to 1000 and avail_out from 100 to 0, then 3096 input bytes were consumed
						// and 100 bytes produced.
						this.internalBufferPos += (int)(avail_in - this.zStream.avail_in);
						bytesRead += (int)(avail_out - this.zStream.avail_out);
						// At the end of the compressed data the loop stops and the partial count
						// is returned; any other non-Ok code throws.
						if (returnCode == ReturnCode.StreamEnd)
						{
							break;
						}
						if (returnCode != ReturnCode.Ok)
						{
							throw new Exception("ZLib Error: " + ZLib.GetErrorMessage(returnCode));
						}
					}
				}
			}
			return bytesRead;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("Write not supported");
		}

		public override void Flush()
		{
			throw new NotSupportedException("Flush not supported");
		}

		public override bool CanRead
		{
			get
			{
				return inStream.CanRead;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return false;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException("Seek not supported");
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("SetLength not supported");
		}

		public override long Length
		{
			get
			{
				throw new NotSupportedException("Length not supported");
			}
		}

		public override long Position
		{
			get
			{
				throw new NotSupportedException("Position not supported.");
			}
			set
			{
				throw new NotSupportedException("Position not supported.");
			}
		}
	}
}
