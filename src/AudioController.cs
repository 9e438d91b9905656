using UnityEngine;

namespace Frima.Igloo.Sound {
	/// <summary>
	/// Plays its clip in a loop on its own source while it is enabled (the game's ambient sound).
	/// </summary>
	public class AudioController : MonoBehaviour {
		public AudioClip m_Clip;
		public bool m_Loop = true;
		public float m_Volume = 1f;

		private AudioSource m_Source;

		void Awake() {
			m_Source = GetComponent<AudioSource>();
			if (m_Source == null) {
				m_Source = gameObject.AddComponent<AudioSource>();
			}
		}

		void OnEnable() {
			if (m_Clip == null) {
				m_Clip = AudioClip.Create(gameObject.name, 44100, 1, 44100, false);
			}
			m_Source.clip = m_Clip;
			m_Source.loop = m_Loop;
			m_Source.volume = m_Volume;
			m_Source.Play();
		}

		void OnDisable() {
			if (m_Source != null) {
				m_Source.Stop();
			}
		}
	}
}
