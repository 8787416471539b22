using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Small helpers shared by the cameras, the loading scene and the config loading.
/// </summary>
public static class Utils
{
	public static RenderTexture CreateRenderTexture(int width, int height)
	{
		return new RenderTexture(width, height, 24);
	}

	/// <summary>
	/// The text as UTF-8 bytes in a stream read from the start, e.g. for an XmlSerializer.
	/// </summary>
	public static Stream ToMemoryStream(string text)
	{
		return new MemoryStream(Encoding.UTF8.GetBytes(text));
	}

	/// <summary>
	/// Reads a PNG or JPEG file into a new texture; LoadImage resizes it to the image.
	/// </summary>
	public static Texture2D LoadImageFromDisk(string fileName)
	{
		byte[] bytes = File.ReadAllBytes(fileName);
		Texture2D texture = new Texture2D(2, 2);
		texture.LoadImage(bytes);
		return texture;
	}

	/// <summary>
	/// Maps a linear 0..1 animation factor to one that speeds up from 0 and slows down into 1
	/// (half a cosine wave). For example 0.25 gives about 0.15 and 0.5 gives 0.5.
	/// </summary>
	public static float AcceleratedSlowDown(float factor)
	{
		return 0.5f - Mathf.Cos(factor * Mathf.PI) * 0.5f;
	}
}
