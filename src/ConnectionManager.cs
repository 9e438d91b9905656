/*
 * Tracks internet connectivity by requesting a ping URL that is expected to answer with status
 * 204. Update sends a periodic ping every m_PingDelay unscaled seconds and serves queued Ping
 * callbacks one at a time; m_PingWait keeps two checks from overlapping. A failed check is retried
 * once after 2 seconds before it counts as an error. While connected, a change in local or
 * external IP, port or GUID marks the connection lost and disconnects the game server.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConnectionManager : MonoSingleton<ConnectionManager>
{
	[SerializeField]
	private float m_PingDelay = 5f;

	[SerializeField]
	private bool m_PingEnabled = true;

	[SerializeField]
	private bool m_WarnOnlyOneTime = true;

	[SerializeField]
	private string m_PingURL = "https://clients3.google.com/generate_204";

	private float m_PingElapsed;

	private bool m_PingWait;

	private WWW m_PingRequest;

	[SerializeField]
	private bool m_WarnOnReconnect;

	/// <summary>
	/// Pending Ping callbacks, served first in, first out, one per check.
	/// </summary>
	private List<System.Action<EInternetError>> m_CallbackPing = new List<System.Action<EInternetError>>();

	private bool m_Connected;

	private string m_PlayerIP = string.Empty;

	private int m_PlayerPort = -1;

	private string m_ExternalPlayerIP = string.Empty;

	private int m_ExternalPlayerPort = -1;

	private string m_PlayerGUID = string.Empty;

	public bool PingWait
	{
		get
		{
			return this.m_PingWait;
		}
	}

	public bool Connected
	{
		get
		{
			return this.m_Connected;
		}
	}

	public void Ping(System.Action<EInternetError> aCallback)
	{
		this.m_CallbackPing.Add(aCallback);
	}

	public void Stop()
	{
		this.m_PingEnabled = false;
		this.m_PingElapsed = 0f;
	}

	public void Resume()
	{
		this.m_PingEnabled = true;
		this.m_PingElapsed = 0f;
	}

	public void Update()
	{
		if (this.m_Connected)
		{
			// A network change aborts any ping in progress and resets the timer, so the next check
			// starts fresh after m_PingDelay.
			if (this.DetectIpAndPortChange())
			{
				if (ApplicationManager.useDebugLog)
				{
					Debug.LogWarning("ConnectionManager :: Update : IP address or port has changed, calling server disconnection");
				}
				this.m_Connected = false;
				this.m_PingWait = false;
				this.Resume();
				if (this.m_PingRequest != null)
				{
					this.m_PingRequest.Dispose();
				}
				base.StopAllCoroutines();
				MonoSingleton<NordadexManager>.Instance.DowManager.ServerConnection.Disconnect();
				return;
			}
		}
		if (this.m_PingEnabled && !this.m_PingWait)
		{
			this.m_PingElapsed += Time.unscaledDeltaTime;
			if (this.m_PingElapsed >= this.m_PingDelay)
			{
				// The coroutine sets m_PingWait before its first yield, so the callback check
				// below waits if this ping started in the same frame.
				base.StartCoroutine(this.WaitForInternetStatus(null, true));
			}
		}
		if (!this.m_PingWait && this.m_CallbackPing.Count > 0)
		{
			base.StartCoroutine(this.WaitForInternetStatus(delegate(EInternetError result)
			{
				// Serves the oldest callback, then removes it from the queue.
				this.m_CallbackPing[0].SafeInvoke(result);
				this.m_CallbackPing.RemoveAt(0);
			}, true));
		}
	}

	private bool DetectIpAndPortChange()
	{
		bool result = false;
		// Each cached value is refreshed as it is compared, so a change is reported once, not on
		// every later call.
		if (this.m_PlayerIP != Network.player.ipAddress)
		{
			this.m_PlayerIP = Network.player.ipAddress;
			result = true;
		}
		if (this.m_PlayerPort != Network.player.port)
		{
			this.m_PlayerPort = Network.player.port;
			result = true;
		}
		if (this.m_ExternalPlayerIP != Network.player.externalIP)
		{
			this.m_ExternalPlayerIP = Network.player.externalIP;
			result = true;
		}
		if (this.m_ExternalPlayerPort != Network.player.externalPort)
		{
			this.m_ExternalPlayerPort = Network.player.externalPort;
			result = true;
		}
		if (this.m_PlayerGUID != Network.player.guid)
		{
			this.m_PlayerGUID = Network.player.guid;
			result = true;
		}
		return result;
	}

	protected override void Init()
	{
		this.m_Connected = true;
		// Seeds the cached address values; the result is ignored so the first Update sees no
		// change.
		this.DetectIpAndPortChange();
	}

	private void OnInternetStatusCheck(EInternetError aError, System.Action<EInternetError> aCallback)
	{
		if (aError == EInternetError.OK)
		{
			// Only the change from disconnected to connected raises OnInternetReconnected and
			// reseeds the address cache.
			if (!this.m_Connected)
			{
				this.m_Connected = true;
				this.DetectIpAndPortChange();
				MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnInternetReconnected, new object[0]);
				if (this.m_WarnOnReconnect)
				{
					GenericPopup.Show("CARC_UI_CREATE_ONLINE_GAME_TITLE", ELocalizationSection.UI_HUD, null);
				}
			}
		}
		else if (this.m_WarnOnlyOneTime)
		{
			if (this.m_Connected)
			{
				this.m_Connected = false;
				MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnInternetError, new object[]
				{
					aError
				});
			}
		}
		else
		{
			this.m_Connected = false;
			MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnInternetError, new object[]
			{
				aError
			});
		}
		// The callback receives the result whether the check passed or failed.
		if (aCallback != null)
		{
			aCallback(aError);
		}
	}

	private IEnumerator WaitForInternetStatus(System.Action<EInternetError> aCallback, bool aRetryIfFail)
	{
		this.m_PingWait = true;
		// Each attempt waits at most 5 unscaled seconds; a failure and retry can therefore take
		// about 5 + 2 + 5 = 12 seconds.
		float tStatusDelay = 5f;
		float tStatusElapsed = 0f;
		WWW request = this.m_PingRequest = new WWW(this.m_PingURL);
		while (!request.isDone)
		{
			tStatusElapsed += Time.unscaledDeltaTime;
			if (tStatusElapsed >= tStatusDelay)
			{
				break;
			}
			yield return null;
		}
		bool connected = false;
		if (request.isDone)
		{
			foreach (KeyValuePair<string, string> header in request.responseHeaders)
			{
				// Connected when the status line, held under "STATUS" among the headers, is 204.
				if (header.Key == "STATUS" && header.Value.Contains("204"))
				{
					connected = true;
					break;
				}
			}
		}
		this.m_PingWait = false;
		// Resets the periodic timer so the next automatic ping comes m_PingDelay seconds after
		// this check.
		this.m_PingElapsed = 0f;
		if (request != null)
		{
			request.Dispose();
			request = null;
		}
		if (connected)
		{
			this.OnInternetStatusCheck(EInternetError.OK, aCallback);
		}
		else if (aRetryIfFail)
		{
			if (ApplicationManager.useDebugLog)
			{
				Debug.LogWarning("ConnectionManager :: WaitForInternetStatus WARNING : Ping failed once, waiting 2 seconds and retrying a 2nd time...");
			}
			// Sets m_PingWait again so no other ping starts during the 2-second pause; the retry
			// passes false, so a second failure reports Error.
			this.m_PingWait = true;
			yield return new WaitForSecondsRealtime(2f);
			base.StartCoroutine(this.WaitForInternetStatus(aCallback, false));
		}
		else
		{
			this.OnInternetStatusCheck(EInternetError.Error, aCallback);
		}
		yield break;
	}
}
