// Stand-in for UnityEngine's camera, line renderer, sound and textures, written from what the
// scripts call. There is no renderer or device: sound plays on a clock that the frames advance,
// and the webcam gives one blank frame. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [field: SerializeField] public float fieldOfView { get; set; } = 60;

        /// <summary>A pinhole projection onto Screen.width x Screen.height; z is the depth.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var focal = Screen.height / 2f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return new Vector3(Screen.width / 2f + local.x / local.z * focal, Screen.height / 2f + local.y / local.z * focal, local.z);
        }
    }

    public class Renderer : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
    }

    public class LineRenderer : Renderer
    {
        [field: SerializeField] public float startWidth { get; set; }
        [field: SerializeField] public float endWidth { get; set; }
        [SerializeField] Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>
        /// The channels and stream arguments are ignored and the clip holds no samples, only a
        /// length of lengthSamples divided by frequency; Unity's clip keeps its channel count and
        /// sample data.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> playing = new List<AudioSource>();
        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        public float time { get; set; }
        bool paused;
        float delay;

        static AudioSource() => Engine.FrameStarted += () =>
        {
            playing.RemoveAll(source => !source);
            playing.ToList().ForEach(source => source.Advance(Time.deltaTime));
        };

        public void Play() => PlayDelayed(0);

        /// <summary>A source with no clip plays nothing.</summary>
        public void PlayDelayed(float delay)
        {
            if (clip is null) return;
            this.delay = delay;
            time = 0;
            paused = false;
            isPlaying = true;
            if (!playing.Contains(this)) playing.Add(this);
        }

        /// <summary>The stand-in's audio clock is Time.time.</summary>
        public void PlayScheduled(double time) => PlayDelayed(Math.Max(0, (float)time - Time.time));

        public void Stop()
        {
            isPlaying = paused = false;
            time = 0;
            playing.Remove(this);
        }

        public void Pause()
        {
            paused = isPlaying;
            isPlaying = false;
        }

        public void UnPause()
        {
            isPlaying = isPlaying || paused;
            paused = false;
        }

        void Advance(float step)
        {
            if (!this || !isPlaying || clip is null) return;
            if (delay > 0)
            {
                delay -= step;
                return;
            }
            time += step;
            if (time < clip.length) return;
            if (loop) time %= clip.length;
            else Stop();
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// SetPixels stores a copy of any array, whatever its length; Unity checks the array
        /// against width times height.
        /// </summary>
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public Color[] GetPixels() => (Color[])pixels.Clone();
        /// <summary>
        /// Apply does nothing here because there is no GPU copy, where Unity uploads the pixels;
        /// GetPixels above already returns what SetPixels stored.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    /// <summary>
    /// Stands in for a camera device: after Play, one blank frame of a fixed size arrives at the start
    /// of the next frame. Until then the size is 16 by 16, as in Unity.
    /// </summary>
    public class WebCamTexture : Texture
    {
        public bool isPlaying { get; private set; }
        public bool didUpdateThisFrame { get; private set; }
        int framesSincePlay;

        public void Play()
        {
            width = height = 16;
            isPlaying = true;
            framesSincePlay = 0;
            Engine.FrameStarted += Deliver;
        }

        public void Stop() => isPlaying = false;

        void Deliver()
        {
            didUpdateThisFrame = isPlaying && framesSincePlay++ == 0;
            if (didUpdateThisFrame)
            {
                width = 320;
                height = 240;
            }
            else Engine.FrameStarted -= Deliver;
        }

        public Color[] GetPixels() => new Color[width * height];
    }
}
