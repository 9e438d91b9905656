// Stand-in for UniGif: decodes the first frame of a GIF with StbImageSharp.
using System.IO;
using System.Linq;
using StbImageSharp;
using UnityEngine;

public static class UniGif
{
	public class GifTexture
	{
		public Texture2D m_texture2d;
		public float m_delaySec;

		public GifTexture(Texture2D texture2d, float delaySec)
		{
			m_texture2d = texture2d;
			m_delaySec = delaySec;
		}
	}

	/// <summary>The first frame; its m_texture2d is null when the data is not a GIF that decodes.</summary>
	public static GifTexture GetTextureList(byte[] bytes, FilterMode filterMode = FilterMode.Bilinear, TextureWrapMode wrapMode = TextureWrapMode.Clamp, bool debugLog = false)
	{
		Texture2D tex = null;
		float delay = 0f;
		if (bytes != null && bytes.Length > 6 && bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F')
		{
			tex = Texture2D.Decode(bytes, false);
			try
			{
				using (var s = new MemoryStream(bytes))
					delay = (ImageResult.AnimatedGifFramesFromStream(s, ColorComponents.RedGreenBlueAlpha).FirstOrDefault()?.DelayInMs ?? 0) / 1000f;
			}
			catch (System.Exception) { }
		}
		if (tex != null)
		{
			tex.filterMode = filterMode;
			tex.wrapMode = wrapMode;
		}
		else if (debugLog) Debug.LogWarning("UniGif: the data is not a GIF that decodes");
		return new GifTexture(tex, delay);
	}
}
