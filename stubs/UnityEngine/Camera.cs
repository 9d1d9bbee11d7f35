// Stand-in for the Unity engine: orthographic Camera, colliders, Physics.Raycast and LayerMask.
namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	// Always looks down +z from its position (src never rotates a camera); perspective is not drawn either.
	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f, farClipPlane = 1000f;
		public int cullingMask = -1;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		float fixedAspect;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.objects)
					if (go.tag == "MainCamera" && go.activeInHierarchy) {
						Camera c = go.camera;
						if (c != null && c.enabled) return c;
					}
				return null;
			}
		}

		public float aspect { get { return fixedAspect > 0 ? fixedAspect : (float)Screen.width / Screen.height; } set { fixedAspect = value; } }
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 v = WorldToViewportPoint(p);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / (2 * orthographicSize * aspect) + 0.5f, (p.y - c.y) / (2 * orthographicSize) + 0.5f, p.z - c.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (v.x - 0.5f) * 2 * orthographicSize * aspect, c.y + (v.y - 0.5f) * 2 * orthographicSize, c.z + v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
		public Ray ScreenPointToRay(Vector3 p)
		{
			Vector3 o = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
			return new Ray(o, Vector3.forward);
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		// the box the collider spans, in the object's own units
		internal virtual Vector3 Center { get { return Vector3.zero; } }
		internal virtual Vector3 Size { get { return Vector3.one; } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		internal override Vector3 Center { get { return center; } }
		internal override Vector3 Size { get { return size; } }
	}


	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, Mathf.Infinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance) { return Raycast(ray, out hit, distance, DefaultRaycastLayers); }
		// Nearest box hit among active objects with an enabled collider; the test runs in each box's own space.
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask)
		{
			hit = new RaycastHit();
			float best = distance;
			bool found = false;
			foreach (GameObject go in Engine.objects.ToArray()) {
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
				foreach (Component comp in go.components) {
					var col = comp as Collider;
					if (col == null || !col.enabled || col.destroyed) continue;
					Transform t = go.transform;
					Vector3 o = t.InverseTransformPoint(ray.origin) - col.Center;
					Vector3 d = t.InverseTransformVector(ray.direction);
					Vector3 half = col.Size * 0.5f;
					float near = float.NegativeInfinity, far = float.PositiveInfinity;
					bool miss = false;
					for (int i = 0; i < 3 && !miss; i++) {
						if (Mathf.Abs(d[i]) < 1e-9f) { miss = o[i] < -half[i] || o[i] > half[i]; continue; }
						float a = (-half[i] - o[i]) / d[i], b = (half[i] - o[i]) / d[i];
						if (a > b) { float s = a; a = b; b = s; }
						near = Mathf.Max(near, a); far = Mathf.Min(far, b);
						miss = near > far;
					}
					if (miss || far < 0) continue;
					float dist = Mathf.Max(near, 0);
					if (dist <= best) {
						best = dist; found = true;
						hit = new RaycastHit { point = ray.GetPoint(dist), distance = dist, collider = col };
					}
				}
			}
			return found;
		}
	}

	public struct LayerMask
	{
		public int value;
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "Card" };
		public static int NameToLayer(string name) { return System.Array.IndexOf(names, name) is int i && i >= 0 && name != "" ? i : -1; }
		public static implicit operator int(LayerMask m) { return m.value; }
		public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
	}
}
