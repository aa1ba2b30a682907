// Stand-in for Unity's engine (UnityEngine): animations draw nothing, but a clip that plays takes its
// length, and sends the messages of its events to its object as their times pass. The clips and their
// events are asset data that the host gives the prefab.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length = 1f;
		public bool loop;
		public AnimationEvent[] events = new AnimationEvent[0];
	}

	[Serializable]
	public class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	public class AnimationState
	{
		internal AnimationClip clip;
		internal float time;
		internal bool playing;

		public float speed = 1f;

		public float normalizedTime
		{
			get { return clip.length > 0f ? time / clip.length : 1f; }
			set { time = value * clip.length; }
		}

		/// <summary>Moves the time on, sends the events passed, and tells whether the clip plays on.</summary>
		internal bool Advance(float deltaTime, GameObject target)
		{
			float from = time;
			time += deltaTime * speed;
			foreach(AnimationEvent e in clip.events)
			{
				if(speed >= 0f ? e.time > from && e.time <= time : e.time < from && e.time >= time)
					target.SendMessage(e.functionName, SendMessageOptions.RequireReceiver);
			}
			if(time >= 0f && time <= clip.length)
				return true;
			if(!clip.loop || clip.length <= 0f)
			{
				time = Mathf.Clamp(time, 0f, clip.length);
				return false;
			}
			time = (time % clip.length + clip.length) % clip.length;
			return true;
		}
	}

	/// <summary>The legacy animation component: named clips, one default.</summary>
	public class Animation : Behaviour, IAnimated
	{
		public AnimationClip clip;
		public AnimationClip[] clips = new AnimationClip[0];
		[NonSerialized] Dictionary<string, AnimationState> states;

		public AnimationState this[string name] { get { return State(name); } }

		AnimationState State(string name)
		{
			if(states == null)
			{
				states = new Dictionary<string, AnimationState>();
				foreach(AnimationClip c in clips.Concat(new[] { clip }).Where(c => c != null))
					states[c.name] = new AnimationState { clip = c };
			}
			return states.TryGetValue(name, out AnimationState s) ? s : null;
		}

		public bool isPlaying { get { return states != null && states.Values.Any(s => s.playing); } }

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		/// <summary>Stops the others and plays this clip from where its time stands.</summary>
		public bool Play(string animation)
		{
			AnimationState s = State(animation);
			if(s == null)
				return false;
			foreach(AnimationState other in states.Values)
				other.playing = false;
			Start(s);
			return true;
		}

		/// <summary>
		/// Unlike Unity's Blend, which fades a clip's weight toward a target over a time, this one
		/// just starts the clip and leaves the others playing.
		/// </summary>
		public void Blend(string animation)
		{
			AnimationState s = State(animation);
			if(s != null)
				Start(s);
		}

		void Start(AnimationState s)
		{
			if(!s.playing && (s.speed >= 0f ? s.time >= s.clip.length : s.time <= 0f))
				s.time = s.speed >= 0f ? 0f : s.clip.length;
			s.playing = true;
			if(!Engine.playing.Contains(this))
				Engine.playing.Add(this);
		}

		public void Stop()
		{
			if(states == null)
				return;
			foreach(AnimationState s in states.Values)
			{
				s.playing = false;
				s.time = 0f;
			}
		}

		void IAnimated.Advance(float deltaTime)
		{
			if(destroyed || !isPlaying)
			{
				Engine.playing.Remove(this);
				return;
			}
			if(!enabled || !gameObject.activeInHierarchy)
				return;
			foreach(AnimationState s in states.Values.Where(s => s.playing).ToArray())
				s.playing = s.Advance(deltaTime, gameObject);
		}
	}

	/// <summary>The animator's states, one clip each, by the clip's name.</summary>
	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips = new AnimationClip[0];
	}

	public class Animator : Behaviour, IAnimated
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;
		[NonSerialized] AnimationState current;
		[NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public void Play(string stateName)
		{
			CrossFade(stateName, 0f, 0, 0f);
		}

		/// <summary>
		/// The transition time and the layer are ignored: unlike Unity, which blends over
		/// transitionDuration, this switches to the new state at once.
		/// </summary>
		public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime)
		{
			AnimationClip c = runtimeAnimatorController == null ? null
				: runtimeAnimatorController.animationClips.FirstOrDefault(x => x.name == stateName);
			if(c == null)
				return;
			current = new AnimationState { clip = c, playing = true };
			current.normalizedTime = normalizedTime;
			if(!Engine.playing.Contains(this))
				Engine.playing.Add(this);
		}

		/// <summary>
		/// The value is only stored; unlike Unity, no state or transition reads it here.
		/// </summary>
		public void SetFloat(string name, float value) { floats[name] = value; }

		void IAnimated.Advance(float deltaTime)
		{
			if(destroyed || current == null || !current.playing)
			{
				Engine.playing.Remove(this);
				return;
			}
			if(enabled && gameObject.activeInHierarchy)
				current.playing = current.Advance(deltaTime * speed, gameObject);
		}
	}
}
