// Stand-in for the Unity engine: WWW over HttpClient, textures decoded with StbImageSharp (their size), sprites, Network.player, camera, animator, canvas and audio state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using StbImageSharp;
using UnityEngine.Host;

namespace UnityEngine
{
	/// <summary>A real HTTP GET started by the constructor; it progresses on its own.</summary>
	public class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		Dictionary<string, string> m_Headers = new Dictionary<string, string>();
		byte[] m_Bytes = new byte[0];
		string m_Error;
		Texture2D m_Texture;
		volatile bool m_Done;

		public WWW(string url)
		{
			this.url = url;
			Engine.s_Requests.Add(Task.Run(() => Fetch(url)));
		}

		async Task Fetch(string address)
		{
			var headers = new Dictionary<string, string>();
			try
			{
				using (var resp = await s_Client.GetAsync(address, m_Cancel.Token))
				{
					m_Bytes = await resp.Content.ReadAsByteArrayAsync(m_Cancel.Token);
					headers["STATUS"] = string.Format("HTTP/{0}.{1} {2} {3}", resp.Version.Major, resp.Version.Minor, (int)resp.StatusCode, resp.ReasonPhrase);
					foreach (var h in resp.Headers.Concat(resp.Content.Headers)) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					if (!resp.IsSuccessStatusCode) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (OperationCanceledException) when (m_Cancel.IsCancellationRequested) { m_Error = "Request aborted"; }
			catch (Exception e) { m_Error = e.InnerException?.Message ?? e.Message; }
			m_Headers = headers;
			m_Done = true;
		}

		public string url { get; }
		public bool isDone => m_Done;
		public string error => m_Done ? m_Error : null;
		public byte[] bytes => m_Done ? m_Bytes : new byte[0];
		public string text => System.Text.Encoding.UTF8.GetString(bytes);
		public Dictionary<string, string> responseHeaders => m_Done ? m_Headers : new Dictionary<string, string>();

		/// <summary>The body decoded as PNG or JPEG, or null when it is neither.</summary>
		public Texture2D texture
		{
			get
			{
				if (m_Texture == null && m_Done) m_Texture = Texture2D.Decode(m_Bytes, true);
				return m_Texture;
			}
		}

		public void Dispose() { if (!m_Done) m_Cancel.Cancel(); }
	}

	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	/// <summary>A decoded image's size; nothing is drawn, so the pixels are not kept.</summary>
	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>The image the data decodes to (with pngOrJpegOnly, only PNG or JPEG); null when it does not decode.</summary>
		internal static Texture2D Decode(byte[] data, bool pngOrJpegOnly)
		{
			if (data == null || data.Length < 4) return null;
			bool png = data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G', jpg = data[0] == 0xFF && data[1] == 0xD8;
			if (pngOrJpegOnly && !png && !jpg) return null;
			ImageResult img;
			try { img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return null; }
			return img == null ? null : new Texture2D(img.Width, img.Height);
		}
	}

	public sealed class Sprite : Object
	{
		Sprite() { }
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, m_Name = texture != null ? texture.name : "" };
		}
	}

	public struct NetworkPlayer
	{
		public NetworkPlayer(string ip, int port) : this() { ipAddress = ip; this.port = port; externalIP = "UNASSIGNED_SYSTEM_ADDRESS"; externalPort = 65535; guid = Network.s_Guid; }
		public string ipAddress { get; set; }
		public int port { get; set; }
		public string externalIP { get; set; }
		public int externalPort { get; set; }
		public string guid { get; set; }
		public override string ToString() => ipAddress;
	}

	public static class Network
	{
		internal static readonly string s_Guid = new Random().NextInt64(1, long.MaxValue).ToString();
		/// <summary>This machine's player; a test may set it to stand for a network change.</summary>
		public static NetworkPlayer player { get; set; } = new NetworkPlayer("127.0.0.1", 0);
	}

	public sealed class Camera : Behaviour
	{
		public static Camera main => Engine.Find(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
		public float depth { get; set; }
	}

	/// <summary>Keeps the parameters that scripts set; a trigger reads as a set bool until it is reset.</summary>
	public class Animator : Behaviour
	{
		[NonSerialized] readonly Dictionary<string, float> m_Params = new Dictionary<string, float>();
		/// <summary>
		/// Any parameter name is accepted, and a name never set reads as 0, so GetBool gives false.
		/// Unity instead warns about parameters its controller does not define.
		/// </summary>
		float Get(string name) { float v; return m_Params.TryGetValue(name, out v) ? v : 0f; }
		public float speed { get; set; } = 1f;
		public void SetBool(string name, bool value) => m_Params[name] = value ? 1f : 0f;
		public bool GetBool(string name) => Get(name) != 0f;
		public void SetTrigger(string name) => m_Params[name] = 1f;
		public void ResetTrigger(string name) => m_Params[name] = 0f;
	}

	/// <summary>
	/// Empty, so none of the getters and setters of Unity's MaterialPropertyBlock exist here.
	/// </summary>
	public sealed class MaterialPropertyBlock
	{
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
	}

	public sealed class AudioClip : Object
	{
		AudioClip() { }
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length => frequency > 0 ? (float)samples / frequency : 0f;

		/// <summary>
		/// The stream argument is ignored, and no sample data is kept.
		/// </summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { m_Name = name, samples = lengthSamples, channels = channels, frequency = frequency };
		}
	}

	/// <summary>Nothing is heard: it tracks what plays, and keeps every one-shot clip in PlayedOneShots.</summary>
	public sealed class AudioSource : Behaviour
	{
		[NonSerialized] public List<AudioClip> PlayedOneShots = new List<AudioClip>();
		[NonSerialized] bool m_Playing;
		[NonSerialized] float m_Start;
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;

		public void Play()
		{
			m_Playing = clip != null;
			m_Start = Time.unscaledTime;
		}

		public void Stop() => m_Playing = false;
		public bool isPlaying => m_Playing && isActiveAndEnabled && clip != null && (loop || Time.unscaledTime - m_Start < clip.length);
		public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
		/// <summary>
		/// The volume scale and the source's volume are ignored; the clip is only recorded.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) PlayedOneShots.Add(clip); }
	}
}
