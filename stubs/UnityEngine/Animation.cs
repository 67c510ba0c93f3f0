// Stand-in for the Unity engine: legacy Animation with its named states, keeping play state, time, speed and weight.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		public float length = 1f;

		// a clip's curves are art that did not come with the scripts: a blank clip moves nothing
		public void SampleAnimation(GameObject go, float time)
		{
		}
	}

	public sealed class AnimationState
	{
		public string name;

		public AnimationClip clip;

		public bool enabled;

		public float weight;

		public float speed = 1f;

		public float time;

		public int layer;

		public float length { get { return this.clip == null ? 1f : this.clip.length; } }

		public float normalizedTime
		{
			get { return this.length > 0f ? this.time / this.length : 0f; }
			set { this.time = value * this.length; }
		}
	}

	public sealed class Animation : Behaviour
	{
		private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				if (!this.states.TryGetValue(name, out AnimationState state))
				{
					state = new AnimationState { name = name };
					this.states[name] = state;
				}
				return state;
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in this.states.Values)
				{
					if (s.enabled)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool Play(string name)
		{
			foreach (AnimationState s in this.states.Values)
			{
				s.enabled = false;
			}
			AnimationState state = this[name];
			state.enabled = true;
			state.weight = 1f;
			state.time = 0f;
			return true;
		}

		public void Stop()
		{
			foreach (AnimationState s in this.states.Values)
			{
				s.enabled = false;
				s.time = 0f;
			}
		}
	}
}
