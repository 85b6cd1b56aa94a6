// Stand-in for UnityEngine's rendering, animation and audio parts: they keep their values and draw nothing;
// an Animator trigger fires the animation events that the scene gives it, by method name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Renderers, animation and audio components keep the values they are given and draw or play
    /// nothing, while bounds, curves and the camera's screen mapping are computed in simplified
    /// form.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Texture : Object { public int width { get; set; } = 1; public int height { get; set; } = 1; }
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    /// <summary>A blank placeholder picture, named after the art it stands for.</summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; set; } = new Texture2D(1, 1);
        public Rect rect => new Rect(0, 0, texture.width, texture.height);
        public Bounds bounds => new Bounds(Vector3.zero, Vector3.one);
        /// <summary>
        /// The rect and pivot are ignored and the sprite always spans its whole texture, unlike
        /// Unity, which cuts the sprite to rect around pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class Shader : Object { public static Shader Find(string name) => new Shader { name = name }; }
    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source?.shader; color = source?.color ?? Color.white; name = source?.name; if (source != null) foreach (var p in source.properties) properties[p.Key] = p.Value; }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public void SetFloat(string name, float value) => properties[name] = value;
        public float GetFloat(string name) => properties.TryGetValue(name, out var v) ? (float)v : 0;
        public Color GetColor(string name) => properties.TryGetValue(name, out var v) ? (Color)v : Color.white;
        public void SetInt(string name, int value) => properties[name] = value;
    }
    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        public Material sharedMaterial { get => material; set => material = value; }
        public int sortingOrder { get; set; }
        /// <summary>
        /// A unit box at the transform's position whatever is drawn, unlike Unity, which bounds the
        /// actual mesh or sprite.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one);
    }
    public class MeshRenderer : Renderer { }
    public class MeshFilter : Component { public Mesh mesh { get; set; } public Mesh sharedMesh { get => mesh; set => mesh = value; } }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
    }
    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public void SetPosition(int i, Vector3 p) => points[i] = p;
        public Vector3 GetPosition(int i) => points[i];
    }
    public class TrailRenderer : Renderer { public void Clear() { } public float time { get; set; } }
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Clear() { }
    }

    /// <summary>An orthographic camera: screen x, y map along its right and up, screen z along its forward.</summary>
    public class Camera : Behaviour
    {
        /// <summary>
        /// Falls back to any camera when none is tagged MainCamera, unlike Unity, which then gives
        /// null.
        /// </summary>
        public static Camera main => Engine.FindAll<Camera>(false).FirstOrDefault(c => c.CompareTag("MainCamera")) ?? Engine.FindAll<Camera>(false).FirstOrDefault();
        public float orthographicSize { get; set; } = 5;
        public bool orthographic { get; set; } = true;
        public float aspect => (float)Screen.width / Screen.height;
        public Color backgroundColor { get; set; }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var x = (p.x / Screen.width - 0.5f) * 2 * orthographicSize * aspect;
            var y = (p.y / Screen.height - 0.5f) * 2 * orthographicSize;
            return transform.position + transform.right * x + transform.up * y + transform.forward * p.z;
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var d = w - transform.position;
            return new Vector3((Vector3.Dot(d, transform.right) / (2 * orthographicSize * aspect) + 0.5f) * Screen.width,
                (Vector3.Dot(d, transform.up) / (2 * orthographicSize) + 0.5f) * Screen.height, Vector3.Dot(d, transform.forward));
        }
        public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0)), transform.forward);
    }

    /// <summary>Keeps its parameters; a trigger fires, after their delays, the animation events that the scene registered for it.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, List<(float delay, string method)>> events = new Dictionary<string, List<(float, string)>>();
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed { get; set; } = 1;
        public string lastTrigger { get; private set; }
        /// <summary>What the scene's clip does to the object while the Animator is enabled: it moves it this far a second.</summary>
        public Vector3 motion { get; set; }
        public Animator() { Engine.Updated += Move; }
        void Move()
        {
            if (destroyed) Engine.Updated -= Move;
            else if (enabled && motion != Vector3.zero && gameObject.activeInHierarchy) transform.position += motion * Time.deltaTime;
        }
        /// <summary>What the scene's animation clips do: at the end of the clip that a trigger plays, call a method.</summary>
        public void OnTrigger(string trigger, string method, float delay = 0.25f)
        {
            if (!events.TryGetValue(trigger, out var list)) events[trigger] = list = new List<(float, string)>();
            list.Add((delay, method));
        }
        public void SetTrigger(string name)
        {
            lastTrigger = name;
            if (!events.TryGetValue(name, out var list)) return;
            foreach (var (delay, method) in list)
                Engine.Later(delay, () => { if (this && gameObject.activeInHierarchy) gameObject.SendMessage(method); });
        }
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && (bool)v;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) ? (float)v : 0;
        public void Play(string state, int layer = -1, float time = 0) => lastTrigger = state;
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
    }
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }
        public int length => keys.Length;
        public Keyframe this[int i] => keys[i];
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        /// <summary>Linear between keys, held at the ends.</summary>
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            // Tangents are ignored, unlike Unity, which shapes each segment with the keys'
            // inTangent and outTangent.
            for (var i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, t));
            return keys[keys.Length - 1].value;
        }
    }
    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// Always white, unlike Unity, which blends the gradient's colour and alpha keys at t.
        /// </summary>
        public Color Evaluate(float t) => Color.white;
    }

    public class AnimationClip : Object
    {
        readonly Dictionary<string, AnimationCurve> curves = new Dictionary<string, AnimationCurve>();
        public bool legacy { get; set; }
        public float length => curves.Values.Select(c => c.keys.LastOrDefault().time).DefaultIfEmpty(0).Max();
        /// <summary>
        /// Ignores relativePath and type, so curves with the same property name overwrite one
        /// another; Unity keeps them apart.
        /// </summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) => curves[propertyName] = curve;
        internal IReadOnlyDictionary<string, AnimationCurve> Curves => curves;
    }
    public class AnimationState { public string name; public float speed = 1; public float time; }
    /// <summary>Plays legacy clips: their localPosition curves move the transform over the clip's length.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        AnimationClip playing;
        float started;
        public AnimationClip clip { get; set; }
        /// <summary>
        /// A fresh state on every call, even for an unknown name, so setting its speed or time
        /// changes nothing; Unity returns the clip's live state, or null for an unknown name.
        /// </summary>
        public AnimationState this[string name] => new AnimationState { name = name };
        public void AddClip(AnimationClip c, string name) { clips[name] = c; c.name = name; }
        public void RemoveClip(string name) => clips.Remove(name);
        public bool Play() => clip != null && Play(clip.name);
        public bool Play(string name)
        {
            if (!clips.TryGetValue(name, out playing) && (clip == null || clip.name != name)) return false;
            playing ??= clip;
            started = Time.time;
            Engine.Updated -= Tick; Engine.Updated += Tick;
            Tick();
            return true;
        }
        public void Stop() { playing = null; Engine.Updated -= Tick; }
        public bool isPlaying => playing != null;
        public bool IsPlaying(string name) => playing != null && playing.name == name;
        void Tick()
        {
            if (!this || playing == null) { Engine.Updated -= Tick; return; }
            var t = Time.time - started;
            var p = transform.localPosition;
            foreach (var c in playing.Curves.Where(c => c.Key.StartsWith("localPosition.")))
            {
                if (c.Key.EndsWith(".x")) p.x = c.Value.Evaluate(t);
                if (c.Key.EndsWith(".y")) p.y = c.Value.Evaluate(t);
                if (c.Key.EndsWith(".z")) p.z = c.Value.Evaluate(t);
            }
            transform.localPosition = p;
            if (t >= playing.length) Stop();
        }
        public IEnumerator GetEnumerator() => clips.Keys.Select(k => this[k]).GetEnumerator();
    }

    /// <summary>A blank placeholder sound, named after the clip it stands for.</summary>
    public class AudioClip : Object
    {
        public float length { get; set; } = 1;
    }
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
        public static bool pause { get; set; }
    }
    /// <summary>Plays nothing; keeps what it was asked to play, so the host can show it.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool mute { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool isPlaying { get; private set; }
        public string lastPlayed { get; private set; }
        public void Play() { isPlaying = clip != null; lastPlayed = clip?.name; }
        public void PlayOneShot(AudioClip c, float volumeScale = 1) => lastPlayed = c?.name;
        public void Stop() => isPlaying = false;
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
    }
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
    }
}
