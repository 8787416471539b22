// A plain stand-in for the Unity engine: rendering, textures, immediate-mode GUI and inspector
// attributes. Nothing is drawn; the values that are set are kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// Draws an object; here it keeps its sorting values.
	public class Renderer : Component
	{
		public string sortingLayerName { get; set; }
		public int sortingOrder { get; set; }
	}

	/// Draws a sprite.
	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; }
		public Vector2 size { get; set; }
	}

	/// A sprite asset (blank).
	public class Sprite : Object
	{
	}

	/// A shader, known by its name only.
	public class Shader : Object
	{
		private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

		/// Returns a shader named so.
		public static Shader Find(string name)
		{
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}

		/// The same id for the same property name for the whole run.
		public static int PropertyToID(string name)
		{
			lock (propertyIds)
			{
				int id;
				if (!propertyIds.TryGetValue(name, out id))
				{
					id = propertyIds.Count + 1;
					propertyIds.Add(name, id);
				}
				return id;
			}
		}
	}

	/// A material: the property values set on it.
	public class Material : Object
	{
		private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		private readonly Dictionary<int, int> ints = new Dictionary<int, int>();
		private readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
		private readonly Dictionary<int, Vector4[]> vectorArrays = new Dictionary<int, Vector4[]>();

		public Material(Shader shader)
		{
		}

		/// A copy of the source's values.
		public Material(Material source)
		{
			mainTexture = source.mainTexture;
			floats = new Dictionary<int, float>(source.floats);
			ints = new Dictionary<int, int>(source.ints);
			textures = new Dictionary<int, Texture>(source.textures);
			vectorArrays = new Dictionary<int, Vector4[]>(source.vectorArrays);
		}

		public Texture mainTexture { get; set; }

		public void SetFloat(int nameID, float value)
		{
			floats[nameID] = value;
		}

		public void SetInt(int nameID, int value)
		{
			ints[nameID] = value;
		}

		public void SetTexture(int nameID, Texture value)
		{
			textures[nameID] = value;
		}

		public void SetVectorArray(int nameID, Vector4[] values)
		{
			vectorArrays[nameID] = (Vector4[])values.Clone();
		}
	}

	/// How a texture is sampled.
	public enum FilterMode
	{
		Point
	}

	/// How a texture repeats outside 0..1.
	public enum TextureWrapMode
	{
		Repeat
	}

	/// A texture's size and sampling settings.
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	/// A texture with its pixels in memory: four bytes a pixel, written white so the memory is in use.
	public class Texture2D : Texture
	{
		private byte[] pixels;

		public Texture2D(int width, int height)
		{
			SetSize(width, height);
		}

		private void SetSize(int w, int h)
		{
			width = w;
			height = h;
			pixels = new byte[w * h * 4];
			Array.Fill(pixels, byte.MaxValue);
		}

		/// Takes the size from a PNG (IHDR) or JPEG (SOFn) header; false if the data is neither.
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (!ReadPngSize(data, out w, out h) && !ReadJpegSize(data, out w, out h))
			{
				return false;
			}
			SetSize(w, h);
			return true;
		}

		private static bool ReadPngSize(byte[] data, out int w, out int h)
		{
			w = h = 0;
			byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
			if (data == null || data.Length < 24)
			{
				return false;
			}
			for (int i = 0; i < signature.Length; i++)
			{
				if (data[i] != signature[i])
				{
					return false;
				}
			}
			if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R')
			{
				return false;
			}
			w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			return w > 0 && h > 0;
		}

		private static bool ReadJpegSize(byte[] data, out int w, out int h)
		{
			w = h = 0;
			if (data == null || data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
			{
				return false;
			}
			int pos = 2;
			while (pos + 3 < data.Length)
			{
				if (data[pos] != 0xFF)
				{
					return false;
				}
				byte marker = data[pos + 1];
				if (marker == 0xFF)
				{
					// Fill byte before a marker.
					pos++;
					continue;
				}
				if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8))
				{
					// Markers without a length.
					pos += 2;
					continue;
				}
				if (marker == 0xD9 || marker == 0xDA)
				{
					// End of image or start of scan before any frame header.
					return false;
				}
				int length = (data[pos + 2] << 8) | data[pos + 3];
				bool isFrameHeader = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
				if (isFrameHeader)
				{
					if (pos + 8 >= data.Length)
					{
						return false;
					}
					h = (data[pos + 5] << 8) | data[pos + 6];
					w = (data[pos + 7] << 8) | data[pos + 8];
					return w > 0 && h > 0;
				}
				pos += 2 + length;
			}
			return false;
		}
	}

	/// A texture that a camera renders into.
	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}
	}

	/// Draws textures through materials; here nothing is drawn.
	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest)
		{
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
		{
		}
	}

	/// 3D text drawn in the world.
	public class TextMesh : Component
	{
		public string text { get; set; }
	}

	/// Immediate-mode GUI layout; labels are collected for the host to show.
	public static class GUILayout
	{
		/// The labels of the current frame, cleared by the loop before OnGUI.
		public static List<string> frameLabels = new List<string>();

		public static void Label(string text, GUIStyle style)
		{
			frameLabels.Add(text);
		}
	}

	/// How GUI text looks.
	public class GUIStyle
	{
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public int fontSize { get; set; }
	}

	/// A GUI style's look in one state.
	public class GUIStyleState
	{
		public Color textColor { get; set; }
	}

	/// Hides a public field from the inspector.
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	/// A field's tooltip in the inspector.
	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string tooltip)
		{
		}
	}
}
