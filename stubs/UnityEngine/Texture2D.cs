// Stand-in for UnityEngine.Texture2D (Unity engine): keeps its size, pixels and loaded image bytes.
using System;

namespace UnityEngine
{
	public class Texture2D : Texture
	{
		Color[] pixels;

		// The encoded image last given to LoadImage (for stand-ins that pass images on).
		internal byte[] imageBytes;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[Math.Max(0, width * height)];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
			{
				pixels[y * width + x] = color;
			}
		}

		public Color GetPixel(int x, int y)
		{
			x = Math.Clamp(x, 0, Math.Max(0, width - 1));
			y = Math.Clamp(y, 0, Math.Max(0, height - 1));
			return pixels.Length == 0 ? Color.clear : pixels[y * width + x];
		}

		public void Apply()
		{
		}

		// Keeps the bytes; takes the size from a PNG header when there is one.
		public bool LoadImage(byte[] data)
		{
			imageBytes = data;
			if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				pixels = new Color[width * height];
			}
			return true;
		}
	}
}
