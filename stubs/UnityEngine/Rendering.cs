// Stand-in for Unity's engine (UnityEngine): renderers, meshes, sprites, particles and sound hold their
// state and draw nothing; the camera does the orthographic conversions between screen, viewport and
// world.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material material;
		public int sortingOrder;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Bounds bounds;

		/// <summary>
		/// Ignores the triangles and the submesh, unlike Unity, which stores the indices on the
		/// mesh. Only vertices, uv and bounds hold state here.
		/// </summary>
		public void SetTriangles(int[] triangles, int submesh) { }
		public void MarkDynamic() { }
		public void Optimize() { }

		public void RecalculateBounds()
		{
			bounds = vertices.Length == 0 ? new Bounds() : new Bounds(vertices[0], Vector3.zero);
			foreach(Vector3 v in vertices)
				bounds.Encapsulate(v);
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// Returns a new shader for any name, unlike Unity, which gives null when no shader of that
		/// name exists.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		[SerializeField] Shader m_Shader;
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Material(Shader shader) { m_Shader = shader; }

		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
		public Color GetColor(string propertyName) { return colors.TryGetValue(propertyName, out Color c) ? c : Color.clear; }
	}

	/// <summary>A picture's size; the host makes one with <see cref="Create"/>.</summary>
	public class Sprite : Object
	{
		public Rect rect { get; private set; }
		public Bounds bounds { get; private set; }

		/// <summary>A sprite of the rect's size in pixels, its pivot given as a fraction of the size.</summary>
		public static Sprite Create(Rect rect, Vector2 pivot, float pixelsToUnits)
		{
			var size = new Vector3(rect.width / pixelsToUnits, rect.height / pixelsToUnits, 0.2f);
			var center = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f);
			return new Sprite { rect = rect, bounds = new Bounds(center, size) };
		}
	}

	public class ParticleSystem : Component
	{
		public bool enableEmission = true;
		public float time;

		/// <summary>No particles are drawn, so none are alive.</summary>
		public bool IsAlive(bool withChildren) { return false; }
		public void Clear(bool withChildren) { }
	}

	public class AudioSource : Behaviour
	{
		public bool isPlaying { get; private set; }

		/// <summary>
		/// isPlaying turns true here and nothing sets it back, unlike Unity, where it goes false
		/// once the clip ends or the source is stopped.
		/// </summary>
		public void Play() { isPlaying = true; }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	/// <summary>An orthographic camera looking along its transform's forward.</summary>
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public int cullingMask = -1;

		/// <summary>The enabled camera of an active object tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				foreach(GameObject go in Engine.objects)
				{
					if(go.tag == "MainCamera" && go.activeInHierarchy)
					{
						var cam = go.GetComponent<Camera>();
						if(cam != null && cam.enabled)
							return cam;
					}
				}
				return null;
			}
		}

		float aspect { get { return (float)Screen.width / Screen.height; } }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 d = position - t.position;
			return new Vector3(Vector3.Dot(d, t.right) / (2f * orthographicSize * aspect) + 0.5f,
				Vector3.Dot(d, t.up) / (2f * orthographicSize) + 0.5f, Vector3.Dot(d, t.forward));
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Transform t = transform;
			return t.position + t.right * ((position.x - 0.5f) * 2f * orthographicSize * aspect)
				+ t.up * ((position.y - 0.5f) * 2f * orthographicSize) + t.forward * position.z;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), transform.forward);
		}
	}
}
