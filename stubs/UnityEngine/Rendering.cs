// Stand-in for the Unity engine (UnityEngine): cameras, renderers, art assets, animation, audio and particles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    // Perspective camera looking along its transform's +forward.
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
        public float aspect { get { Rect r = pixelRect; return r.width / r.height; } }

        public static Camera[] allCameras { get { return Host.Components<Camera>().Where(c => c.enabled && Alive(c)).ToArray(); } }
        public static Camera main { get { return allCameras.FirstOrDefault(c => c.tag == "MainCamera"); } }

        private float TanHalfFov { get { return Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f); } }

        // Camera-space direction through a screen point, with z = 1.
        private Vector3 ViewDirection(Vector3 screen)
        {
            Rect r = pixelRect;
            float t = TanHalfFov;
            return new Vector3(((screen.x - r.x) / r.width * 2f - 1f) * t * aspect, ((screen.y - r.y) / r.height * 2f - 1f) * t, 1f);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 d = transform.rotation * ViewDirection(position);
            return new Ray(transform.position + d * nearClipPlane, d);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.position + transform.rotation * (ViewDirection(position) * position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Rect r = pixelRect;
            float t = TanHalfFov;
            return new Vector3(r.x + (l.x / (l.z * t * aspect) + 1f) * 0.5f * r.width, r.y + (l.y / (l.z * t) + 1f) * 0.5f * r.height, l.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        private Material shared;
        [NonSerialized] private bool ownsMaterial;

        public Material sharedMaterial
        {
            get { return shared; }
            set
            {
                shared = value;
                ownsMaterial = false;
            }
        }

        // The first read gives this renderer its own copy; later reads return that same instance.
        public Material material
        {
            get
            {
                if (!ownsMaterial)
                {
                    shared = shared == null ? new Material() : new Material(shared);
                    ownsMaterial = true;
                }
                return shared;
            }
            set
            {
                shared = value;
                ownsMaterial = true;
            }
        }

        public Bounds bounds
        {
            get
            {
                Collider c = GetComponent<Collider>();
                // Takes an attached collider's bounds, or else a tiny box at the pivot, whereas
                // Unity's renderer bounds come from the mesh and ignore colliders.
                return c != null ? c.bounds : new Bounds(transform.position, Vector3.one * 0.01f);
            }
        }

        public bool isVisible
        {
            get
            {
                GameObject g = gameObject;
                if (!enabled || !g.activeFlag || g.isAsset)
                {
                    return false;
                }
                // Only the bounds center is projected, so a renderer partly on screen with its
                // center off screen reads false; Unity counts it visible when any camera, the
                // scene view included, would draw any of it.
                Vector3 p = bounds.center;
                foreach (Camera cam in Camera.allCameras)
                {
                    Vector3 s = cam.WorldToScreenPoint(p);
                    if ((cam.cullingMask & (1 << g.layer)) != 0 && s.z >= cam.nearClipPlane && s.z <= cam.farClipPlane && cam.pixelRect.Contains(s))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Mesh : Object
    {
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public Color color = Color.white;

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name + " (Instance)";
            mainTexture = source.mainTexture;
            color = source.color;
        }
    }

    public class Texture : Object
    {
        internal int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        internal TextAsset(byte[] data) { this.data = data; }

        public string text { get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return data; } }
    }

    public class AnimationClip : Object
    {
        public float length;
        public WrapMode wrapMode;
    }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float speed = 1f;

        public float length { get { return clip != null ? clip.length : 0f; } }
    }

    // Keeps only play state: a non-looping clip stops once its length in game seconds has passed.
    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public WrapMode wrapMode;
        private Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        [NonSerialized] private AnimationState current;
        [NonSerialized] private bool playing, looping;
        [NonSerialized] private double endTime;

        public AnimationState this[string name] { get { return states.TryGetValue(name, out AnimationState s) ? s : null; } }

        public void AddClip(AnimationClip clip, string newName)
        {
            states[newName] = new AnimationState { name = newName, clip = clip };
        }

        public bool isPlaying { get { return playing; } }
        public bool IsPlaying(string name) { return playing && current != null && current.name == name; }
        /// <summary>
        /// When no state holds the default clip, current stays null, so isPlaying is true while
        /// IsPlaying gives false for every name; Unity keeps a state for the default clip under the
        /// clip's name.
        /// </summary>
        public bool Play() { return clip != null && Begin(states.Values.FirstOrDefault(s => s.clip == clip), clip); }

        public bool Play(string name)
        {
            AnimationState s = this[name];
            return s != null && s.clip != null && Begin(s, s.clip);
        }

        public void Stop()
        {
            playing = false;
            current = null;
        }

        private bool Begin(AnimationState state, AnimationClip c)
        {
            WrapMode mode = wrapMode != WrapMode.Default ? wrapMode : c.wrapMode;
            float speed = state != null && state.speed != 0f ? Mathf.Abs(state.speed) : 1f;
            current = state;
            playing = true;
            looping = mode == WrapMode.Loop || mode == WrapMode.PingPong;
            endTime = Host.now + c.length / speed;
            return true;
        }

        internal void Tick()
        {
            if (playing && !looping && Host.now + 1e-6 >= endTime)
            {
                Stop();
            }
        }

        internal override void CopyFrom(Component src, Dictionary<Object, Object> map)
        {
            base.CopyFrom(src, map);
            states = ((Animation)src).states.ToDictionary(p => p.Key, p => new AnimationState { name = p.Value.name, clip = p.Value.clip, speed = p.Value.speed });
        }
    }

    public class AudioClip : Object
    {
        public float length;
    }

    // Playing writes "sound <clip name>" to Host.Log (unless muted).
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, mute;
        public float volume = 1f;
        [NonSerialized] private bool playing;
        [NonSerialized] private double endTime;

        public bool isPlaying { get { return playing && (loop || Host.now < endTime); } }

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            playing = true;
            endTime = Host.now + clip.length;
            Sound(clip);
        }

        public void Stop() { playing = false; }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        /// <summary>
        /// Loudness is not modelled: volumeScale is ignored here, as is volume, whereas in Unity
        /// they scale the clip's output.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null)
            {
                Sound(clip);
            }
        }

        private void Sound(AudioClip c)
        {
            if (!mute)
            {
                Host.Log.Add("sound " + c.name);
            }
        }
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true;
        private int count;

        public int particleCount { get { return count; } }
        /// <summary>
        /// Particles are only counted and never expire, so particleCount grows until
        /// ClearParticles; Unity's legacy emitter removes each particle once its energy runs out.
        /// </summary>
        public void Emit() { count++; }
        public void Emit(int n) { count += n; }
        public void ClearParticles() { count = 0; }
    }
}
