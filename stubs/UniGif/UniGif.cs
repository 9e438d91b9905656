// Stand-in for UniGif: decodes the first frame of a GIF with StbImageSharp.
using UnityEngine;

public static class UniGif
{
	public class GifTexture
	{
		public Texture2D m_texture2d;

		public GifTexture(Texture2D texture2d)
		{
			m_texture2d = texture2d;
		}
	}

	/// <summary>The first frame; its m_texture2d is null when the data is not a GIF that decodes.</summary>
	public static GifTexture GetTextureList(byte[] bytes, FilterMode filterMode = FilterMode.Bilinear, TextureWrapMode wrapMode = TextureWrapMode.Clamp, bool debugLog = false)
	{
		Texture2D tex = null;
		if (bytes != null && bytes.Length > 6 && bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F')
		{
			tex = Texture2D.Decode(bytes, false);
		}
		if (tex == null && debugLog) Debug.LogWarning("UniGif: the data is not a GIF that decodes");
		return new GifTexture(tex);
	}
}
