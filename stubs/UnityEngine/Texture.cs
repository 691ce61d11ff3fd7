// Stand-in for Unity's textures, materials, shaders and Resources; images are decoded and encoded by SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace UnityEngine
{
	public class Texture2D : Object
	{
		Color[] _pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			_pixels = new Color[width * height];
		}

		public int width { get; private set; }
		public int height { get; private set; }

		/// <summary>Row 0 is the bottom of the image, as in Unity; coordinates outside are clamped.</summary>
		public Color GetPixel(int x, int y) =>
			_pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];

		/// <summary>Replaces size and pixels with a PNG or JPG image.</summary>
		public bool LoadImage(byte[] data)
		{
			using var bitmap = SKBitmap.Decode(data);
			if (bitmap == null) return false;
			width = bitmap.Width;
			height = bitmap.Height;
			_pixels = new Color[width * height];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					var c = bitmap.GetPixel(x, height - 1 - y);
					_pixels[y * width + x] = new Color(c.Red / 255f, c.Green / 255f, c.Blue / 255f, c.Alpha / 255f);
				}
			}
			return true;
		}

		public byte[] EncodeToJPG(int quality)
		{
			using var bitmap = new SKBitmap(width, height);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					var c = _pixels[y * width + x];
					bitmap.SetPixel(x, height - 1 - y, new SKColor((byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255), (byte)(c.a * 255)));
				}
			}
			using var image = SKImage.FromBitmap(bitmap);
			using var encoded = image.Encode(SKEncodedImageFormat.Jpeg, quality);
			return encoded.ToArray();
		}

		/// <summary>Pixels live only in memory here, so there is nothing to upload.</summary>
		public void Apply()
		{
		}

		internal void Release()
		{
			width = height = 0;
			_pixels = new Color[0];
		}
	}

	public sealed class Shader : Object
	{
		public static Shader Find(string name) => new Shader { name = name };
	}

	public sealed class Material : Object
	{
		readonly System.Collections.Generic.Dictionary<string, float> _floats = new System.Collections.Generic.Dictionary<string, float>();
		public Texture2D mainTexture;
		public Shader shader;
		public Color color = Color.white;

		public void SetFloat(string name, float value) => _floats[name] = value;
		public float GetFloat(string name) => _floats.TryGetValue(name, out var value) ? value : 0f;
	}

	public static class Resources
	{
		/// <summary>Loads an image from the Resources folder beside the program.</summary>
		public static Object Load(string path)
		{
			foreach (var ext in new[] { ".png", ".jpg" })
			{
				var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
				if (!File.Exists(file)) continue;
				var texture = new Texture2D(1, 1) { name = path };
				texture.LoadImage(File.ReadAllBytes(file));
				return texture;
			}
			return null;
		}
	}
}
