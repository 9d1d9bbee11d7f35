// Stand-in for the Unity engine: plain holders (Renderer, Material, Texture, Light, audio, particles, Animator), Resources and SystemInfo.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		Material[] shared = { new Material((Shader)null) };
		[NonSerialized] bool owned;

		public Material sharedMaterial { get { return shared.Length > 0 ? shared[0] : null; } set { shared = new[] { value }; owned = false; } }
		// like the engine: the first read makes this renderer its own copies
		public Material material { get { return materials.Length > 0 ? shared[0] : null; } set { shared = new[] { value }; owned = true; } }
		public Material[] materials
		{
			get
			{
				if (!owned) {
					shared = Array.ConvertAll(shared, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
					owned = true;
				}
				return (Material[])shared.Clone();
			}
			set { shared = (Material[])value.Clone(); owned = true; }
		}
	}

	public class Shader : Object
	{
		static Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		public static Shader Find(string name)
		{
			Shader s;
			// Any name gives a shader, made on first request and reused afterwards; Unity gives
			// null for a name that no shader has.
			if (!found.TryGetValue(name, out s)) found[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();
		public Shader shader;

		public Material(Shader shader) { this.shader = shader; props["_Color"] = Color.white; }
		public Material(Material source) { shader = source.shader; name = source.name; props = new Dictionary<string, object>(source.props); }

		T Get<T>(string key, T fallback) { object v; return props.TryGetValue(key, out v) && v is T ? (T)v : fallback; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public void SetColor(string name, Color c) { props[name] = c; }
		public Color GetColor(string name) { return Get(name, new Color(0, 0, 0, 0)); }
		public void SetTexture(string name, Texture t) { props[name] = t; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetFloat(string name, float f) { props[name] = f; }
		public void SetTextureOffset(string name, Vector2 v) { props[name + "_ST.offset"] = v; }
		public void SetTextureScale(string name, Vector2 v) { props[name + "_ST.scale"] = v; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f, range = 10f;
	}

	public class AudioClip : Object
	{
		public float length = 1f;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, dopplerLevel = 1f, minDistance = 1f;
		public bool mute, loop, playOnAwake = true;
		[NonSerialized] bool playing;
		[NonSerialized] float end;

		// no sound: playing lasts the clip's length
		public bool isPlaying { get { return playing && (loop || Time.time < end); } }
		public void Play()
		{
			playing = clip != null;
			end = Time.time + (clip == null ? 0 : clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f));
		}
		public void Pause() { playing = false; }
		public void Stop() { playing = false; }
		/// <summary>
		/// Plays nothing and leaves isPlaying as it was; Unity plays the clip once alongside the
		/// source's own clip.
		/// </summary>
		public void PlayOneShot(AudioClip c) { }
	}

	public class ParticleSystem : Component
	{
		public bool enableEmission = true;
		public float duration = 5f, startSize = 1f;
		[NonSerialized] bool playing = true, paused;
		public bool isPlaying { get { return playing && !paused; } }
		public void Play() { Play(true); }
		public void Play(bool withChildren) { playing = true; paused = false; }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { playing = false; paused = false; }
		public void Pause() { paused = true; }
	}

	public class ParticleEmitter : Component
	{
		public bool enabled = true;
		public float minSize = 0.1f, maxSize = 0.1f, angularVelocity, rndAngularVelocity;
		public Vector3 worldVelocity, localVelocity, rndVelocity;
	}

	public struct AnimatorStateInfo
	{
		internal int hash;
		public int nameHash { get { return hash; } }
	}

	// Keeps parameters only; there is no state machine, so the current state is always the base idle state.
	public class Animator : Behaviour
	{
		Dictionary<int, object> values = new Dictionary<int, object>();

		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name)) {
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
			}
			return (int)~crc;
		}
		T Get<T>(int id) { object v; return values.TryGetValue(id, out v) && v is T ? (T)v : default(T); }
		public void SetBool(string name, bool v) { values[StringToHash(name)] = v; }
		public void SetFloat(string name, float v) { values[StringToHash(name)] = v; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { hash = StringToHash("Base.Idle") }; }
	}

	public static class Resources
	{
		internal static Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		public static Object Load(string path) { return Load(path, null); }
		// The art is not in the repository: a load gives the host's template or a blank stand-in of the kind asked
		// (without a kind, guessed from the folder: materials, textures/water, sound/audio, else a prefab:
		// a blank prefab has only a Renderer, since nearly every prefab the scripts load is drawn).
		public static Object Load(string path, Type type)
		{
			Object o;
			string key = path + "|" + (type == null ? "" : type.Name);
			if (loaded.TryGetValue(key, out o) && o) return o;
			object tpl;
			if ((type == null || type == typeof(GameObject) || type == typeof(Object)) && EngineHost.Prefabs.TryGetValue(path, out tpl)) {
				var f = tpl as Func<GameObject>;
				Engine.building = f != null;
				GameObject go;
				try { go = f != null ? f() : (GameObject)tpl; } finally { Engine.building = false; }
				go.self = false;
				MakeAsset(go);
				o = go;
			} else {
				string p = "/" + path.ToLowerInvariant().Replace('\\', '/');
				if (type == null)
					type = p.Contains("/materials/") ? typeof(Material)
						: p.StartsWith("/textures/") || p.StartsWith("/water/") ? typeof(Texture2D)
						: p.StartsWith("/sound/") || p.StartsWith("/audio/") ? typeof(AudioClip)
						: typeof(GameObject);
				string last = path.Substring(path.LastIndexOf('/') + 1);
				if (type == typeof(GameObject) || type == typeof(Object)) {
					var go = new GameObject(last, typeof(Renderer));
					go.self = false;
					MakeAsset(go);
					o = go;
				} else if (type == typeof(Material)) o = new Material((Shader)null);
				else if (type == typeof(Texture2D) || type == typeof(Texture)) o = new Texture2D(64, 64);
				else o = (Object)Activator.CreateInstance(type, true);
				o.name = last;
			}
			// A path that names nothing still yields an object here, so a null check after Load
			// does not fire; Unity returns null for such a path.
			loaded[key] = o;
			return o;
		}

		static void MakeAsset(GameObject go)
		{
			go.asset = true;
			Engine.objects.Remove(go);
			foreach (Transform t in go.transform.children) MakeAsset(t.gameObject);
		}

		/// <summary>
		/// Frees nothing and returns nothing here; Unity unloads the assets that nothing references
		/// and returns an AsyncOperation.
		/// </summary>
		public static void UnloadUnusedAssets() { }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// These are fixed values whatever the machine; Unity reports the device's own memory sizes
		/// in megabytes.
		/// </summary>
		public static int systemMemorySize { get { return 2048; } }
		public static int graphicsMemorySize { get { return 512; } }
	}
}
