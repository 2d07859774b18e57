// Stand-in for UnityEngine (Unity 4.x): Texture2D, an image with pixels in memory: ReadPixels copies from the
// screen (nothing is drawn: the screen is black), EncodeToPNG writes a real PNG of the pixels.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public sealed class Texture2D : Texture
	{
		TextureFormat m_format = TextureFormat.RGBA32;
		byte[] m_pixels;	// RGBA, rows bottom to top (as Unity), made when first needed

		internal Texture2D()
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			m_format = format;
		}

		byte[] Pixels()
		{
			int size = Math.Max(0, width) * Math.Max(0, height) * 4;
			if (m_pixels == null || m_pixels.Length != size)
				m_pixels = new byte[size];
			return m_pixels;
		}

		// uploads the pixels to the GPU: nothing to do here
		public void Apply()
		{
		}

		// copies the screen rectangle `source` (pixels, from the bottom left) to (destX, destY) in the texture
		public void ReadPixels(Rect source, int destX, int destY)
		{
			byte[] pixels = Pixels();
			int w = (int)source.width, h = (int)source.height;
			for (int y = 0; y < h; y++)
			{
				int ty = destY + y;
				if (ty < 0 || ty >= height)
					continue;
				int sy = (int)source.y + y;
				for (int x = 0; x < w; x++)
				{
					int tx = destX + x;
					if (tx < 0 || tx >= width)
						continue;
					int sx = (int)source.x + x;
					bool onScreen = sx >= 0 && sy >= 0 && sx < Screen.width && sy < Screen.height;
					int i = (ty * width + tx) * 4;
					// the screen was cleared to opaque black and nothing was drawn on it
					pixels[i] = pixels[i + 1] = pixels[i + 2] = 0;
					pixels[i + 3] = onScreen ? (byte)255 : (byte)0;
				}
			}
		}

		public byte[] EncodeToPNG()
		{
			byte[] pixels = Pixels();
			bool alpha = m_format != TextureFormat.RGB24;
			int channels = alpha ? 4 : 3;
			MemoryStream raw = new MemoryStream();
			// PNG rows go top to bottom, each led by its filter byte (0: none)
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					int i = (y * width + x) * 4;
					raw.Write(pixels, i, channels);
				}
			}
			MemoryStream idat = new MemoryStream();
			using (ZLibStream z = new ZLibStream(idat, CompressionLevel.Optimal, true))
				raw.WriteTo(z);

			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			byte[] ihdr = new byte[13];
			WriteBE(ihdr, 0, width);
			WriteBE(ihdr, 4, height);
			ihdr[8] = 8;					// bit depth
			ihdr[9] = (byte)(alpha ? 6 : 2);	// colour type: RGBA or RGB
			WriteChunk(png, "IHDR", ihdr);
			WriteChunk(png, "IDAT", idat.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteBE(byte[] b, int at, int value)
		{
			b[at] = (byte)(value >> 24);
			b[at + 1] = (byte)(value >> 16);
			b[at + 2] = (byte)(value >> 8);
			b[at + 3] = (byte)value;
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			WriteBE(head, 0, data.Length);
			for (int i = 0; i < 4; i++)
				head[4 + i] = (byte)type[i];
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = Crc(head, 4, 4, 0xFFFFFFFFu);
			crc = Crc(data, 0, data.Length, crc) ^ 0xFFFFFFFFu;
			byte[] tail = new byte[4];
			WriteBE(tail, 0, (int)crc);
			s.Write(tail, 0, 4);
		}

		static uint[] s_crcTable;

		static uint Crc(byte[] data, int offset, int count, uint crc)
		{
			if (s_crcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				s_crcTable = table;
			}
			for (int i = offset; i < offset + count; i++)
				crc = s_crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			return crc;
		}
	}
}
