// Stand-in for Unity's engine (UnityEngine): the object model. Objects compare equal to null once
// destroyed, Instantiate deep-copies an object with its children and components, and Destroy takes
// effect at the end of the frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideAndDontSave = 61 }

	public class Object
	{
		[NonSerialized] internal bool destroyed;
		[NonSerialized] readonly int instanceID = ++lastInstanceID;
		[NonSerialized] static int lastInstanceID;
		[NonSerialized] string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return instanceID; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && destroyed; }
		public override int GetHashCode() { return instanceID; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		/// <summary>Destroyed at the end of the frame in which the delay has passed.</summary>
		public static void Destroy(Object obj, float t)
		{
			if(!IsNull(obj))
				Engine.destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		public static void DestroyImmediate(Object obj)
		{
			if(IsNull(obj))
				return;
			// In this stub a Transform passed here is removed like any other component, while
			// Unity refuses to destroy a Transform and logs an error saying to destroy its game
			// object instead.
			if(obj is GameObject)
				((GameObject)obj).DestroyNow();
			else if(obj is Component)
				((Component)obj).DestroyNow(true);
			else
				obj.destroyed = true;
		}

		/// <summary>Keeps the object's root, with all its children, when another level loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
			if(go != null)
				go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object Instantiate(Object original)
		{
			if(original is GameObject || original is Component)
			{
				Transform t = original is Component ? ((Component)original).transform : ((GameObject)original).transform;
				return Instantiate(original, t.position, t.rotation);
			}
			var copy = (Object)Activator.CreateInstance(original.GetType(), true);
			CopyFields(original, copy, new Dictionary<object, object>());
			copy.name = original.name + "(Clone)";
			return copy;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			var map = new Dictionary<object, object>();
			GameObject root = original is Component ? ((Component)original).gameObject : (GameObject)original;
			GameObject copy;
			Engine.suspended++;
			try
			{
				copy = CloneTree(root, null, map);
				foreach(var pair in map)
				{
					if(pair.Key is Component)
						CopyFields(pair.Key, pair.Value, map);
				}
				copy.name = root.name + "(Clone)";
				copy.transform.localPosition = position;
				copy.transform.localRotation = rotation;
			}
			finally
			{
				Engine.suspended--;
			}
			Engine.Awaken(copy);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject original, Transform parent, Dictionary<object, object> map)
		{
			var go = new GameObject(original.name);
			go.layer = original.layer;
			go.tag = original.tag;
			go.activeSelfValue = original.activeSelfValue;
			map[original] = go;
			foreach(Component c in original.components)
			{
				Component cc = c is Transform ? go.transform : go.AddComponentRaw(c.GetType());
				map[c] = cc;
			}
			if(parent != null)
				go.transform.SetParentRaw(parent);
			foreach(Transform child in original.transform.children)
				CloneTree(child.gameObject, go.transform, map);
			return go;
		}

		/// <summary>
		/// Copies what Unity serializes: public and [SerializeField] instance fields, not [NonSerialized]
		/// ones. Engine objects inside the copied tree are remapped to their copies; arrays, lists and
		/// [Serializable] classes are copied deeply; other references are left at their initial value.
		/// </summary>
		internal static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for(Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if(!IsSerialized(f))
						continue;
					object v = f.GetValue(from);
					if(CopyValue(v, f.FieldType, map, out object copied))
						f.SetValue(to, copied);
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if(f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
				return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		static bool CopyValue(object v, Type type, Dictionary<object, object> map, out object copied)
		{
			copied = v;
			if(v == null || v is string || type.IsPrimitive || type.IsEnum)
				return true;
			if(v is Object)
			{
				if(map.TryGetValue(v, out object mapped))
					copied = mapped;
				return true;
			}
			Type vt = v.GetType();
			if(vt.IsArray)
			{
				var src = (Array)v;
				Type et = vt.GetElementType();
				var dst = Array.CreateInstance(et, src.Length);
				for(int i = 0; i < src.Length; i++)
				{
					CopyValue(src.GetValue(i), et, map, out object e);
					dst.SetValue(e, i);
				}
				copied = dst;
				return true;
			}
			if(vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = vt.GetGenericArguments()[0];
				var dst = (System.Collections.IList)Activator.CreateInstance(vt);
				foreach(object o in (System.Collections.IList)v)
				{
					CopyValue(o, et, map, out object e);
					dst.Add(e);
				}
				copied = dst;
				return true;
			}
			if(vt.IsValueType)
				return true;
			if(vt.IsDefined(typeof(SerializableAttribute), false))
			{
				object dst = Activator.CreateInstance(vt, true);
				CopyFields(v, dst, map);
				copied = dst;
				return true;
			}
			return false;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach(GameObject go in Engine.objects.ToArray())
			{
				if(!go.activeInHierarchy)
					continue;
				foreach(Component c in go.components)
				{
					if(type.IsInstanceOfType(c))
						found.Add(c);
				}
			}
			var result = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(result);
			return result;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}
	}

	public class ScriptableObject : Object
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HeaderAttribute : Attribute
	{
		/// <summary>
		/// In this stub the header text is discarded, while Unity's HeaderAttribute keeps it in a
		/// public header field for the inspector to draw.
		/// </summary>
		public HeaderAttribute(string header) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type[] types;

		public RequireComponent(Type type) { types = new[] { type }; }
		public RequireComponent(Type type, Type type2) { types = new[] { type, type2 }; }
	}
}
