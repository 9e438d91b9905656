/*
 * Downloads player avatar images and caches them as sprites keyed by player id. Requests enter
 * through RequestAvatarByWWWId or the server player-info events, which queue a Player, or through
 * the avatar-URL event, which queues a URL. Each Update, while the connection is up and no
 * download is marked busy, the first entry of each queue is loaded. DownloadPlayerAvatar decodes
 * the image, records id to image name to sprite, removes the id from both queues, and dispatches
 * OnAvatarSpriteLoaded whether or not a sprite was made.
 */
using System.Collections;
using System.Collections.Generic;
using com.zenmerix;
using com.zenmerix.async;
using UnityEngine;

public class AvatarSpriteManager : MonoSingleton<AvatarSpriteManager>
{
	public Sprite m_DefaultAvatarSprite;

	/// <summary>
	/// Sprites keyed by image name, so players sharing one image share one sprite.
	/// </summary>
	private Dictionary<string, Sprite> m_AvatarSpriteByName = new Dictionary<string, Sprite>();

	/// <summary>
	/// Maps a player id to the key used in m_AvatarSpriteByName.
	/// </summary>
	private Dictionary<int, string> m_AvatarNameByWWWId = new Dictionary<int, string>();

	/// <summary>
	/// Players waiting for a download, keyed by id; reassigning an id replaces the queued Player
	/// rather than duplicating it.
	/// </summary>
	private Dictionary<int, Player> m_AvatarToRequest = new Dictionary<int, Player>();

	/// <summary>
	/// Avatar URLs waiting for a download; only the first URL received for an id is kept.
	/// </summary>
	private Dictionary<int, string> m_UrlAvatarByWWWId = new Dictionary<int, string>();

	private List<int> m_PlayerHasNotFoundAvatarOnServerConnection = new List<int>();

	private bool m_IsBusy;

	/// <summary>
	/// Minutes since midnight when Init ran.
	/// </summary>
	private double m_CurrentDate;

	public static string m_DowAvatarsLocation = "http://www.zenmerix.com/images/avatars/{0}";

	public static string m_UploadedAvatarsLocation = "https://uploads.nordadex.net/avatars/{0}";

	protected override void Init()
	{
		this.m_CurrentDate = System.DateTime.Now.TimeOfDay.TotalMinutes;
		MonoSingleton<NordadexManager>.Instance.DowManager.ServerConnection.PlayerInfoEvent += this.ServerConnection_OnPlayerInfoEvent;
		MonoSingleton<NordadexManager>.Instance.DowManager.ServerConnection.LobbyPlayerInfoEvent += this.ServerConnection_OnLobbyPlayerInfoEvent;
		MonoSingleton<GenericEventManager>.Instance.AddListener<int, string>(EGlobalEvent.OnGetAvatarUrlSucess, new System.Action<int, string>(this.OnGetAvatarUrlSucess));
	}

	private void Update()
	{
		if (this.m_IsBusy)
		{
			return;
		}
		if (MonoSingleton<ConnectionManager>.Instance.Connected)
		{
			// The foreach with an immediate break takes just the first entry; it stays queued
			// until its download finishes and removes it, so later frames move on to the next one.
			foreach (Player player in this.m_AvatarToRequest.Values)
			{
				this.LoadAvatar(player);
				break;
			}
			foreach (KeyValuePair<int, string> urlAvatar in this.m_UrlAvatarByWWWId)
			{
				this.LoadAvatar(urlAvatar.Key, urlAvatar.Value);
				break;
			}
		}
	}

	public Sprite GetAvatarSpriteByWWWId(int aWWWId)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("AvatarSpriteManager::GetAvatarSpriteByWWWId:" + aWWWId);
		}
		// Two-step lookup: id to image name, then name to sprite; null when either step misses,
		// including after a failed download.
		if (this.m_AvatarNameByWWWId.ContainsKey(aWWWId))
		{
			string key = this.m_AvatarNameByWWWId[aWWWId];
			if (this.m_AvatarSpriteByName.ContainsKey(key))
			{
				return this.m_AvatarSpriteByName[key];
			}
		}
		return null;
	}

	public void RequestAvatarByWWWId(int aWWWId, bool aForceReload)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("AvatarSpriteManager::RequestAvatarByWWWId:" + aWWWId);
		}
		Sprite avatarSpriteByWWWId = this.GetAvatarSpriteByWWWId(aWWWId);
		// A cached sprite is reused unless aForceReload is set.
		if (avatarSpriteByWWWId != null && !aForceReload)
		{
			return;
		}
		// Picks one of three sources: a known Player is queued directly; during app boot the
		// server is asked for player info, whose reply queues the Player; otherwise the avatar URL
		// is fetched and arrives through OnGetAvatarUrlSucess.
		Player dowPlayerByWWWId = MonoSingleton<NordadexManager>.Instance.GameInfo.GetDowPlayerByWWWId(aWWWId);
		if (dowPlayerByWWWId != null)
		{
			this.m_AvatarToRequest[aWWWId] = dowPlayerByWWWId;
		}
		else if (MonoSingleton<ApplicationManager>.Instance.IsAppBoot)
		{
			MonoSingleton<NordadexManager>.Instance.DowManager.ServerConnection.AskPlayerInfoRequest(aWWWId);
		}
		else
		{
			MonoSingleton<NordadexManager>.Instance.DowManager.GetUrlAvatar(aWWWId);
		}
	}

	private void OnGetAvatarUrlSucess(int aWWWId, string aUrlAvatar)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("AvatarSpriteManager::OnGetAvatarUrlSucess ID:" + aWWWId + " url:" + aUrlAvatar);
		}
		if (!this.m_UrlAvatarByWWWId.ContainsKey(aWWWId))
		{
			this.m_UrlAvatarByWWWId.Add(aWWWId, aUrlAvatar);
		}
	}

	private void ServerConnection_OnPlayerInfoEvent(PlayerInfoRequest aRequest)
	{
		if (aRequest != null && aRequest.player != null)
		{
			this.m_AvatarToRequest[aRequest.player.w_w_w_id] = aRequest.player;
		}
	}

	private void ServerConnection_OnLobbyPlayerInfoEvent(LobbyPlayerInfoRequest aRequest)
	{
		if (aRequest != null && aRequest.player != null)
		{
			this.m_AvatarToRequest[aRequest.player.w_w_w_id] = aRequest.player;
		}
	}

	private void LoadAvatar(Player aPlayer)
	{
		if (aPlayer == null)
		{
			return;
		}
		string url = string.Empty;
		string imageName = string.Empty;
		// Source priority is image name, then location, then a positive uploaded id. For example
		// an empty image and location with avatar.id 42 formats the upload template with 42 and
		// caches under "42". With none of these, the URL stays empty.
		if (!string.IsNullOrEmpty(aPlayer.avatar.image))
		{
			url = string.Format(AvatarSpriteManager.m_DowAvatarsLocation, aPlayer.avatar.image);
			imageName = aPlayer.avatar.image;
		}
		else if (!string.IsNullOrEmpty(aPlayer.avatar.location))
		{
			url = aPlayer.avatar.location;
			imageName = aPlayer.avatar.location;
		}
		else if (aPlayer.avatar.id > 0)
		{
			url = string.Format(AvatarSpriteManager.m_UploadedAvatarsLocation, aPlayer.avatar.id);
			imageName = aPlayer.avatar.id.ToString();
		}
		base.StartCoroutine(this.DownloadPlayerAvatar(url, imageName, aPlayer.w_w_w_id));
	}

	private void LoadAvatar(int aWWWId, string aUrlAvatar)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("AvatarSpriteManager::LoadAvatar");
		}
		// Known host prefixes are stripped so the cache key matches the bare name the Player
		// overload would use for the same image.
		string imageName = aUrlAvatar;
		if (imageName.Contains("cdn.zenmerix.com"))
		{
			imageName = imageName.Replace("https://cdn.zenmerix.com/images/avatars/", string.Empty);
		}
		if (imageName.Contains("uploads.nordadex.net"))
		{
			imageName = imageName.Replace("https://uploads.nordadex.net/avatars/", string.Empty);
		}
		base.StartCoroutine(this.DownloadPlayerAvatar(aUrlAvatar, imageName, aWWWId));
	}

	private IEnumerator DownloadPlayerAvatar(string aUrl, string aImgName, int aWWWId)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("AvatarSpriteManager::DownloadPlayerAvatar:" + aWWWId);
		}
		// Marks the manager busy so Update starts no further Player or URL download until this one
		// ends.
		this.m_IsBusy = true;
		WWW www = new WWW(aUrl);
		yield return www;
		Texture2D tex = this.GetTextureFromGif(aImgName, www);
		www.Dispose();
		// Images at most 8 pixels in both dimensions count as missing: 8x8 is rejected, while 9x8
		// passes because the width exceeds 8.
		if (tex == null || (tex.width <= 8 && tex.height <= 8))
		{
			if (ApplicationManager.useDebugLog)
			{
				Debug.LogError("AvatarSpriteManager::DownloadPlayerAvatar tex == null || (tex.width <= 8 && tex.height <= 8)");
			}
			this.m_PlayerHasNotFoundAvatarOnServerConnection.Add(aWWWId);
		}
		else
		{
			// Sprite covers the whole texture with its pivot at the bottom-left corner.
			Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0f, 0f));
			this.m_AvatarNameByWWWId[aWWWId] = aImgName;
			this.m_AvatarSpriteByName[aImgName] = sprite;
		}
		// The id leaves both queues on success and on failure, so a failed avatar is not retried
		// on its own.
		if (this.m_AvatarToRequest.ContainsKey(aWWWId))
		{
			this.m_AvatarToRequest.Remove(aWWWId);
		}
		if (this.m_UrlAvatarByWWWId.ContainsKey(aWWWId))
		{
			this.m_UrlAvatarByWWWId.Remove(aWWWId);
		}
		this.m_IsBusy = false;
		// Listeners are told even on failure; they get null from GetAvatarSpriteByWWWId in that
		// case.
		MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnAvatarSpriteLoaded, new object[]
		{
			aWWWId
		});
		yield break;
	}

	private Texture2D GetTextureFromGif(string aImage, WWW aWWW)
	{
		Texture2D result;
		// GIF data is decoded through UniGif; other data uses the texture from the request, but
		// only when the request reported no error.
		if (this.IsGif(aWWW.bytes))
		{
			result = UniGif.GetTextureList(aWWW.bytes, FilterMode.Bilinear, TextureWrapMode.Clamp, false).m_texture2d;
		}
		else if (string.IsNullOrEmpty(aWWW.error))
		{
			result = aWWW.texture;
		}
		else
		{
			result = null;
		}
		return result;
	}

	private bool IsGif(byte[] aByte)
	{
		// Compares the first three bytes with a fixed signature; shorter arrays return false.
		return aByte.Length >= 3 && aByte[0] == 71 && aByte[1] == 73 && aByte[2] == 70;
	}
}
