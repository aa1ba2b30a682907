// Stand-in for Unity's engine (UnityEngine): game objects, components and their activation. Awake and
// OnEnable run when a component first becomes active, OnDisable when it stops being so, and OnDestroy
// when it is destroyed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal bool activeSelfValue = true;
		[NonSerialized] internal bool keepOnLoad;
		[NonSerialized] internal bool isAsset;
		[NonSerialized] readonly Transform transformValue;

		/// <summary>
		/// In this stub any int is stored as the layer, while Unity logs an error when a layer
		/// outside 0 to 31 is set.
		/// </summary>
		public int layer;
		/// <summary>
		/// In this stub any string is accepted as the tag, unlike Unity, which throws when a tag is
		/// set that is not defined in the project's tag list.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			isAsset = Engine.buildingAssets > 0;
			transformValue = (Transform)AddComponentRaw(typeof(Transform));
			if(!isAsset)
				Engine.objects.Add(this);
		}

		public Transform transform { get { return transformValue; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy
		{
			get
			{
				for(Transform t = transformValue; t != null; t = t.parent)
				{
					if(!t.gameObject.activeSelfValue)
						return false;
				}
				return !destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if(activeSelfValue == value)
				return;
			activeSelfValue = value;
			Engine.Refresh(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			foreach(RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach(Type required in rc.types)
				{
					if(GetComponent(required) == null)
						AddComponent(required);
				}
			}
			Component c = AddComponentRaw(type);
			Engine.Refresh(c);
			return c;
		}

		internal Component AddComponentRaw(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObjectValue = this;
			components.Add(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach(Component c in components)
			{
				if(type.IsInstanceOfType(c) && !c.destroyed)
					return c;
			}
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		/// <summary>Searches this object and its children, active ones only, depth first.</summary>
		public T GetComponentInChildren<T>()
		{
			if(!activeInHierarchy)
				return default(T);
			T found = GetComponent<T>();
			if(found != null && !found.Equals(null))
				return found;
			foreach(Transform child in transformValue.children)
			{
				found = child.gameObject.GetComponentInChildren<T>();
				if(found != null && !found.Equals(null))
					return found;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			CollectInChildren(list, includeInactive);
			return list.ToArray();
		}

		void CollectInChildren<T>(List<T> list, bool includeInactive)
		{
			if(!includeInactive && !activeInHierarchy)
				return;
			foreach(Component c in components)
			{
				if(c is T && !c.destroyed)
					list.Add((T)(object)c);
			}
			foreach(Transform child in transformValue.children.ToArray())
				child.gameObject.CollectInChildren(list, includeInactive);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			Engine.SendMessage(this, methodName, false, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Engine.SendMessage(this, methodName, true, value, options);
		}

		public void SendMessage(string methodName)
		{
			Engine.SendMessage(this, methodName, false, null, SendMessageOptions.RequireReceiver);
		}

		internal void DestroyNow()
		{
			if(destroyed)
				return;
			transformValue.SetParentRaw(null);
			DestroyTree();
		}

		void DestroyTree()
		{
			foreach(Transform child in transformValue.children.ToArray())
				child.gameObject.DestroyTree();
			bool wasActive = activeInHierarchy;
			foreach(Component c in components.ToArray())
				c.DestroyNow(wasActive);
			destroyed = true;
			Engine.objects.Remove(this);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject gameObjectValue;

		/// <summary>
		/// In this stub a destroyed component still returns its game object here, while Unity
		/// throws a MissingReferenceException when gameObject is read on a destroyed component.
		/// </summary>
		public GameObject gameObject { get { return gameObjectValue; } }
		public Transform transform { get { return gameObjectValue.transform; } }

		public override string name { get { return gameObjectValue.name; } set { gameObjectValue.name = value; } }

		// Unity 4's shortcuts to the first component of a kind.
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public T GetComponent<T>() { return gameObjectValue.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObjectValue.GetComponent(type); }
		public T GetComponentInChildren<T>() { return gameObjectValue.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObjectValue.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectValue.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			gameObjectValue.SendMessage(methodName, value, options);
		}

		// What the engine has called on this component so far.
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;
		[NonSerialized] internal bool enabledCalled;

		internal void DestroyNow(bool wasActive)
		{
			if(destroyed)
				return;
			if(enabledCalled)
			{
				enabledCalled = false;
				Engine.Call(this, "OnDisable");
			}
			if(this is MonoBehaviour)
				Engine.StopCoroutines((MonoBehaviour)this, null);
			if(awoken)
				Engine.Call(this, "OnDestroy");
			destroyed = true;
			gameObjectValue.components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if(m_Enabled == value)
					return;
				m_Enabled = value;
				Engine.Refresh(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		/// <summary>Started by name, the coroutine can be stopped by name.</summary>
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var routine = (System.Collections.IEnumerator)Engine.Invoke(this, methodName, value != null, value);
			return routine == null ? null : Engine.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, methodName); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this, null); }

		public void Invoke(string methodName, float time)
		{
			Engine.invokes.Add(new Engine.PendingInvoke { target = this, method = methodName, time = Time.time + time });
		}

		public static void print(object message) { Debug.Log(message); }
	}
}
