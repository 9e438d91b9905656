using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Music on a looping source, effects as one-shots on a second source. Each effect and each
/// music has its own clip, named after it.
/// </summary>
public class SoundManager : MonoSingleton<SoundManager> {
	public AudioSource m_MusicSource;
	public AudioSource m_SFXSource;

	private readonly Dictionary<ESFXs, AudioClip> m_SFXClips = new Dictionary<ESFXs, AudioClip>();
	private AudioClip m_MenuMusic;
	private AudioClip m_InGameMusic;

	protected override void Init() {
		if (m_MusicSource == null) {
			m_MusicSource = gameObject.AddComponent<AudioSource>();
		}
		if (m_SFXSource == null) {
			m_SFXSource = gameObject.AddComponent<AudioSource>();
		}
		m_MusicSource.loop = true;
		foreach (ESFXs sfx in Enum.GetValues(typeof(ESFXs))) {
			m_SFXClips[sfx] = CreateClip(sfx.ToString());
		}
		m_MenuMusic = CreateClip("MenuMusic");
		m_InGameMusic = CreateClip("InGameMusic");
	}

	public void PlaySound(ESFXs aSound) {
		m_SFXSource.PlayOneShot(m_SFXClips[aSound]);
	}

	public void PlayMenuMusic() {
		PlayMusic(m_MenuMusic);
	}

	public void PlayInGameMusic() {
		PlayMusic(m_InGameMusic);
	}

	private void PlayMusic(AudioClip aClip) {
		if (m_MusicSource.clip == aClip && m_MusicSource.isPlaying) {
			return;
		}
		m_MusicSource.clip = aClip;
		m_MusicSource.Play();
	}

	private static AudioClip CreateClip(string aName) {
		return AudioClip.Create(aName, 44100, 1, 44100, false);
	}
}
