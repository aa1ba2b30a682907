// Stand-in for Unity's engine (UnityEngine): the transform hierarchy with local and world position,
// rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[SerializeField] Vector3 m_LocalPosition;
		[SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
		[SerializeField] Vector3 m_LocalScale = Vector3.one;
		[NonSerialized] Transform parentValue;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

		/// <summary>
		/// Private in this stub, unlike Unity, where lossyScale is a public read-only property.
		/// </summary>
		Vector3 lossyScale { get { return parentValue == null ? m_LocalScale : Vector3.Scale(parentValue.lossyScale, m_LocalScale); } }

		public Vector3 position
		{
			get { return parentValue == null ? m_LocalPosition : parentValue.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentValue == null ? m_LocalRotation : parentValue.rotation * m_LocalRotation; }
			set { m_LocalRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale, v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
		}

		/// <summary>Setting the parent keeps the world position, rotation and scale.</summary>
		public Transform parent
		{
			get { return parentValue; }
			set
			{
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				SetParentRaw(value);
				position = p;
				rotation = r;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				m_LocalScale = new Vector3(ps.x == 0f ? 0f : s.x / ps.x, ps.y == 0f ? 0f : s.y / ps.y, ps.z == 0f ? 0f : s.z / ps.z);
				Engine.Refresh(gameObject);
			}
		}

		internal void SetParentRaw(Transform value)
		{
			if(parentValue != null)
				parentValue.children.Remove(this);
			parentValue = value;
			if(value != null)
				value.children.Add(this);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while(t.parentValue != null)
					t = t.parentValue;
				return t;
			}
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public void SetAsFirstSibling() { MoveSibling(0); }
		public void SetAsLastSibling() { MoveSibling(-1); }

		void MoveSibling(int index)
		{
			// A transform without a parent keeps its place here, unlike Unity, where root objects
			// are reordered among the scene's roots.
			if(parentValue == null)
				return;
			parentValue.children.Remove(this);
			parentValue.children.Insert(index < 0 ? parentValue.children.Count : index, this);
		}

		public void Rotate(Vector3 eulerAngles) { m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulerAngles); }

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}
}
