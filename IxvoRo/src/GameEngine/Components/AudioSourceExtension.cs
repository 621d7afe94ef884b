using System;
using UnityEngine;

namespace GameEngine.Components
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioSourceExtension : MonoBehaviour
    {
        [field: SerializeField] public AudioSource Player { get; private set; }

        private bool isLooping;
        private bool isPaused;
        private bool isPlaying;


        private void OnValidate()
        {
            if (Player == null)
                Player = GetComponent<AudioSource>();
        }

        public event Action OnPlaybackStarted;
        public event Action OnPlaybackFinished;
        public event Action OnLoopPointReached;
        public event Action OnPlaybackPaused;
        public event Action OnPlaybackResumed;

        private void Update()
        {
            // Finish fires either when a non-looping clip's time reaches its length while still
            // playing, or when playback stopped since the last frame; a pause is not a stop. It
            // resets isPlaying so it fires once per stop. The loop check uses isLooping, which is
            // set only by PlayDelayed and PlayScheduled.
            if (Player.isPlaying && !isLooping && Player.time >= Player.clip.length || !Player.isPlaying && isPlaying && !isPaused)
            {
                isPlaying = false;
                OnPlaybackFinished?.Invoke();
            }
        }

        public void Play()
        {
            Player.Play();
            isPlaying = true;
            // Started fires only if the source is already playing from time zero right after Play.
            if (Player.isPlaying && Player.time == 0f)
            {
                OnPlaybackStarted?.Invoke();
            }
        }

        public void Stop()
        {
            Player.Stop();
            // Stop clears the flags without raising Finished, because isPlaying is already false
            // when Update next runs.
            isLooping = false;
            isPaused = false;
            isPlaying = false;
        }

        public void Pause()
        {
            Player.Pause();
            isPaused = true;
            OnPlaybackPaused?.Invoke();
        }

        public void UnPause()
        {
            Player.UnPause();
            isPaused = false;

            // Raised on resume only when a looping delayed or scheduled play is still running.
            if (Player.isPlaying && isLooping)
            {
                OnLoopPointReached?.Invoke();
            }

            OnPlaybackResumed?.Invoke();
        }

        public void PlayDelayed(float delay)
        {
            Player.PlayDelayed(delay);
            isPlaying = true;
            // isLooping copies Player.loop at the moment of the call. Later changes to Player.loop
            // are not tracked.
            if (Player.loop)
            {
                isLooping = true;
            }
        }

        public void PlayScheduled(double time)
        {
            Player.PlayScheduled(time);
            isPlaying = true;
            if (Player.loop)
            {
                isLooping = true;
            }
        }
    }
}
