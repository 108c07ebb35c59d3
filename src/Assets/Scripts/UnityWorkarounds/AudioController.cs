/*
 * Turns music and sound on and off by storing the choice in PlayerPrefs and setting the volumes of
 * two audio sources to 1 or 0, and plays clips through those sources. The sources belong to an
 * AudioPlayer component on a GameObject named AudioPlayer, which is looked up on every access and
 * created if missing.
 */
using UnityEngine;

namespace BrassUnity
{
    public class AudioController
    {
        /// <summary>
        /// These keys store 1 when a channel is disabled. GetInt returns 0 for a missing key, so
        /// both channels are enabled until turned off.
        /// </summary>
        private string SoundDisabled = "SoundDisabled";
        private string MusicDisabled = "MusicDisabled";

        public AudioController()
        {
            UpdateAudioState();
        }

        public bool IsSoundEnabled()
        {
            return PlayerPrefs.GetInt(SoundDisabled) == 1 ? false : true;
        }

        public void SetSoundEnabled(bool isSoundEnabled)
        {
            // Saving right away writes the choice to disk, and UpdateAudioState then applies it.
            PlayerPrefs.SetInt(SoundDisabled, isSoundEnabled ? 0 : 1);
            PlayerPrefs.Save();

            UpdateAudioState();
        }

        public bool IsMusicEnabled()
        {
            return PlayerPrefs.GetInt(MusicDisabled) == 1 ? false : true;
        }

        public void SetMusicEnabled(bool isMusicEnabled)
        {
            PlayerPrefs.SetInt(MusicDisabled, isMusicEnabled ? 0 : 1);
            PlayerPrefs.Save();

            UpdateAudioState();
        }

        public void UpdateAudioState()
        {
            if (IsMusicEnabled())
            {
                AudioPlayer.MusicAudioSource.volume = 1.0f;
            }
            else
            {
                AudioPlayer.MusicAudioSource.volume = 0.0f;
            }

            if (IsSoundEnabled())
            {
                AudioPlayer.SoundAudioSource.volume = 1.0f;
            }
            else
            {
                AudioPlayer.SoundAudioSource.volume = 0.0f;
            }
        }

        public void PlayMusic(AudioClip musicClip)
        {
            PlayMusic(musicClip, true);
        }

        public void PlayMusic(AudioClip musicClip, bool loop)
        {
            // Restarts only for a different clip or when nothing is playing. Asking again for the
            // clip that is already playing leaves it running and ignores the loop argument.
            if (AudioPlayer.MusicAudioSource.clip != musicClip || !(AudioPlayer.MusicAudioSource.isPlaying)) {
                AudioPlayer.MusicAudioSource.loop = loop;
                AudioPlayer.MusicAudioSource.clip = musicClip;
                AudioPlayer.MusicAudioSource.Play();
            }
        }

        public void PauseMusic()
        {
            AudioPlayer.MusicAudioSource.Pause();
        }

        public void StopMusic()
        {
            AudioPlayer.MusicAudioSource.Stop();
        }

        public bool IsMusicPlaying()
        {
            return AudioPlayer.MusicAudioSource.isPlaying;
            
        }

        public void PlaySound(AudioClip soundClip)
        {
            // PlayOneShot lets overlapping effects share the one source without cutting each other
            // off.
            AudioPlayer.SoundAudioSource.PlayOneShot(soundClip);
        }

        private AudioPlayer AudioPlayer
        {
            get
            {
                // GameObject.Find runs on every access, so each use of this property searches the
                // scene by name.
                GameObject AudioPlayerObject = GameObject.Find("AudioPlayer");
                if (AudioPlayerObject == null)
                {
                    AudioPlayerObject = new GameObject("AudioPlayer");
                    AudioPlayerObject.AddComponent<AudioPlayer>();
                }
                return AudioPlayerObject.GetComponent<AudioPlayer>();
            }
        }
    }
}
