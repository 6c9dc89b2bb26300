// Stand-in for the Unity engine: sprites, renderers, the camera and sound, as blank named placeholders.
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public bool flipX;
    }

    public class RectTransform : Component
    {
        public Vector2 anchoredPosition;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Picks the first enabled camera on an active object here, unlike Unity, which returns the
        /// first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Host.Objects.Where(g => g.activeInHierarchy)
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
    }

    public class AudioSource : Behaviour
    {
        bool _paused;

        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public bool playOnAwake = true;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            _paused = false;
            Host.OnSound(this, clip);
        }

        public void Stop() => isPlaying = _paused = false;

        public void Pause()
        {
            _paused = isPlaying;
            isPlaying = false;
        }

        public void UnPause()
        {
            isPlaying |= _paused;
            _paused = false;
        }

        public void PlayOneShot(AudioClip oneShot) => Host.OnSound(this, oneShot);
    }
}
