// Stand-in for UnityEngine's Texture, Texture2D (pixels in memory, real PNG encoding), RenderTexture and Sprite.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

	public class Texture : Object {
		internal int _width;
		internal int _height;
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;

		public virtual int width { get { return _width; } }
		public virtual int height { get { return _height; } }
	}

	public sealed class Texture2D : Texture {
		Color[] pixels;
		readonly TextureFormat _format;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
		/// <summary>
		/// mipmap and linear are ignored in this stub, which keeps one level of pixels; Unity
		/// builds a mip chain when mipmap is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) {
			_width = width;
			_height = height;
			_format = format;
			pixels = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color) {
			// Coordinates outside the texture are dropped in this stub, unlike Unity, which clamps
			// or repeats them according to wrapMode.
			if (x < 0 || y < 0 || x >= _width || y >= _height) return;
			pixels[y * _width + x] = color;
		}
		public void SetPixels(Color[] colors) {
			if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Texture2D.SetPixels: array size must be at least width*height");
			Array.Copy(colors, pixels, pixels.Length);
		}
		public void Apply() { }

		// Nothing is rendered, so what is read from the screen or RenderTexture.active is opaque black.
		public void ReadPixels(Rect source, int destX, int destY) {
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, Color.black);
		}

		public byte[] EncodeToPNG() { return EncodePng(_width, _height, pixels, _format != TextureFormat.RGB24); }

		// PNG, 8 bits per channel, RGB or RGBA; rows written top first (Unity's y runs bottom-up). No pixels = black.
		internal static byte[] EncodePng(int width, int height, Color[] colors, bool alpha) {
			int channels = alpha ? 4 : 3;
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			BigEndian(header, 0, (uint)width);
			BigEndian(header, 4, (uint)height);
			header[8] = 8;
			header[9] = (byte)(alpha ? 6 : 2);
			Chunk(png, "IHDR", header);
			MemoryStream data = new MemoryStream();
			using (ZLibStream z = new ZLibStream(data, CompressionLevel.Optimal, true)) {
				byte[] row = new byte[1 + width * channels];
				for (int y = height - 1; y >= 0; y--) {
					if (colors != null) {
						for (int x = 0; x < width; x++) {
							Color32 c = colors[y * width + x];
							int at = 1 + x * channels;
							row[at] = c.r; row[at + 1] = c.g; row[at + 2] = c.b;
							if (alpha) row[at + 3] = c.a;
						}
					}
					z.Write(row, 0, row.Length);
				}
			}
			Chunk(png, "IDAT", data.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

		static uint[] crcTable;
		static void Chunk(Stream s, string type, byte[] data) {
			byte[] body = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
			Array.Copy(data, 0, body, 4, data.Length);
			byte[] word = new byte[4];
			BigEndian(word, 0, (uint)data.Length);
			s.Write(word, 0, 4);
			s.Write(body, 0, body.Length);
			BigEndian(word, 0, Crc32(body));
			s.Write(word, 0, 4);
		}
		static uint Crc32(byte[] bytes) {
			if (crcTable == null) {
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++) {
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				crcTable = table;
			}
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in bytes) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}

		internal override Object CloneObject() {
			Texture2D copy = (Texture2D)base.CloneObject();
			copy.pixels = (Color[])pixels.Clone();
			return copy;
		}
	}

	public sealed class RenderTexture : Texture {
		public static RenderTexture active;
		public int depth;
		public RenderTextureFormat format = RenderTextureFormat.ARGB32;

		public RenderTexture(int width, int height, int depth) {
			_width = width;
			_height = height;
			this.depth = depth;
		}
	}

	public sealed class Sprite : Object {
		Texture2D _texture;
		Rect _rect;

		Sprite() { }

		/// <summary>
		/// The pivot is ignored in this stub; Unity stores it on the sprite.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
			Sprite s = new Sprite();
			s._texture = texture;
			s._rect = rect;
			return s;
		}
	}
}
