// Stand-in for Unity's engine (UnityEngine): colliders with world bounds, and raycasts against those
// bounds on the layers of a mask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public abstract class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		/// <summary>The world-space box around the collider.</summary>
		public abstract Bounds bounds { get; }

		/// <summary>The world box around a local box, under the transform's scale and rotation.</summary>
		protected Bounds WorldBounds(Vector3 center, Vector3 size)
		{
			Transform t = transform;
			var b = new Bounds(t.TransformPoint(center), Vector3.zero);
			Vector3 e = size * 0.5f;
			for(int i = 0; i < 8; i++)
				b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
			return b;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds { get { return WorldBounds(center, size); } }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		public override Bounds bounds
		{
			get { return sharedMesh == null ? new Bounds(transform.position, Vector3.zero) : WorldBounds(sharedMesh.bounds.center, sharedMesh.bounds.size); }
		}
	}

	public class Collider2D : Behaviour
	{
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform { get { return collider.transform; } }
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			RaycastHit[] hits = RaycastAll(ray, distance, layerMask);
			hitInfo = hits.FirstOrDefault();
			return hits.Length > 0;
		}

		/// <summary>Every enabled collider on an active object of the mask's layers, nearest first.</summary>
		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			foreach(GameObject go in Engine.objects.ToArray())
			{
				if((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy)
					continue;
				foreach(Component c in go.components)
				{
					var col = c as Collider;
					if(col == null || !col.enabled || !col.bounds.IntersectRay(ray, out float d) || d > distance)
						continue;
					hits.Add(new RaycastHit { collider = col, point = ray.GetPoint(d), distance = d });
				}
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}
	}
}
