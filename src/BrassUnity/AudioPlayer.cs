/*
 * Gives one object two separate audio sources, one exposed for music and one for sound effects.
 */
using UnityEngine;
using Holoville.HOTween;

namespace BrassUnity
{
	public class AudioPlayer : MonoBehaviour
	{
		private AudioSource musicAudioSource;
		private AudioSource soundAudioSource;

		public AudioSource MusicAudioSource
		{
			get {
				return musicAudioSource;
			}
		}

		public AudioSource SoundAudioSource
		{
			get {
				return soundAudioSource;
			}
		}

		private void Awake()
		{
			// Kept across scene loads, so both sources, and whatever they are playing, survive
			// level changes.
			DontDestroyOnLoad(gameObject);
			musicAudioSource = gameObject.AddComponent<AudioSource>();
			soundAudioSource = gameObject.AddComponent<AudioSource>();
		}
	}
}
