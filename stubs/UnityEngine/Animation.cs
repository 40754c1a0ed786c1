// Stand-in for the Unity engine (legacy Animation, AnimationClip, AnimationCurve, Keyframe, Gradient): curves evaluate for real,
// clips do not move anything.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

	public class AnimationClip : Object
	{
		/// <summary>
		/// Settable here; in Unity length is read-only and comes from the clip's curves.
		/// </summary>
		public float length { get; set; } = 1f;
		public float frameRate { get; set; } = 60f;
		public WrapMode wrapMode { get; set; }
		public bool legacy { get; set; } = true;
		/// <summary>
		/// Always false here; Unity reports true for a clip with no curves.
		/// </summary>
		public bool empty { get { return false; } }
	}

	public class AnimationState
	{
		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public bool enabled { get; set; }
		public float time { get; set; }
		/// <summary>
		/// Kept apart from time here; Unity keeps normalizedTime equal to time over length.
		/// </summary>
		public float normalizedTime { get; set; }
		public float speed { get; set; } = 1f;
		public float length { get { return clip == null ? 0f : clip.length; } }
		public float weight { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
	}

	// Plays nothing: a clip "plays" for its length in game time.
	public class Animation : Behaviour, IEnumerable
	{
		readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
		string _playing;
		float _playStart;

		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }

		public AnimationState this[string name] { get { return _states.TryGetValue(name, out AnimationState s) ? s : null; } }

		public bool isPlaying
		{
			get
			{
				if (_playing == null) return false;
				AnimationState s = this[_playing];
				float length = s != null ? s.length : clip != null ? clip.length : 0f;
				// Wrap modes are ignored, so a looping clip stops counting as playing after one
				// length, unlike in Unity.
				return Time.time - _playStart < length;
			}
		}

		public void AddClip(AnimationClip clip, string newName) { _states[newName] = new AnimationState { clip = clip, name = newName }; }
		public void RemoveClip(string clipName) { _states.Remove(clipName); }
		public int GetClipCount() { return _states.Count; }

		public bool Play() { return Play(clip != null ? clip.name : null, PlayMode.StopSameLayer); }
		public bool Play(PlayMode mode) { return Play(); }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode)
		{
			// Any non-null name plays here, even one with no added clip; Unity returns false for
			// an unknown state.
			if (animation == null) return false;
			_playing = animation;
			_playStart = Time.time;
			return true;
		}

		public void Stop() { _playing = null; }
		public void Stop(string name) { if (_playing == name) _playing = null; }
		public bool IsPlaying(string name) { return _playing == name && isPlaying; }
		/// <summary>
		/// CrossFade plays at once and Blend below does nothing; Unity fades weights over
		/// fadeLength.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation); }
		public void Blend(string animation) { }
		public void Blend(string animation, float targetWeight) { }
		public void Blend(string animation, float targetWeight, float fadeLength) { }
		public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }
		public AnimationState PlayQueued(string animation, QueueMode queue) { return PlayQueued(animation, queue, PlayMode.StopSameLayer); }
		public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode) { if (!isPlaying || queue == QueueMode.PlayNow) Play(animation); return this[animation]; }
		public AnimationState CrossFadeQueued(string animation) { return PlayQueued(animation); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength) { return PlayQueued(animation); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue) { return PlayQueued(animation, queue); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue, PlayMode mode) { return PlayQueued(animation, queue, mode); }
		public void Sample() { }

		public IEnumerator GetEnumerator() { return _states.Values.GetEnumerator(); }
	}

	[Serializable]
	public struct Keyframe
	{
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }

		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
	}

	// Evaluates linearly between keys, clamped at the ends.
	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> _keys = new List<Keyframe>();

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return _keys.ToArray(); }
			set { _keys = new List<Keyframe>(value ?? new Keyframe[0]); _keys.Sort((a, b) => a.time.CompareTo(b.time)); }
		}

		public int length { get { return _keys.Count; } }
		public Keyframe this[int index] { get { return _keys[index]; } }
		public WrapMode preWrapMode { get; set; }
		public WrapMode postWrapMode { get; set; }

		public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
		public int AddKey(Keyframe key)
		{
			int i = _keys.FindIndex(k => k.time >= key.time);
			if (i >= 0 && _keys[i].time == key.time) return -1;
			if (i < 0) i = _keys.Count;
			_keys.Insert(i, key);
			return i;
		}
		public void RemoveKey(int index) { _keys.RemoveAt(index); }
		public int MoveKey(int index, Keyframe key) { _keys.RemoveAt(index); return AddKey(key); }

		/// <summary>
		/// Tangents and the pre and post wrap modes are ignored; Unity evaluates Hermite segments
		/// from the tangents and can loop or ping-pong outside the keys.
		/// </summary>
		public float Evaluate(float time)
		{
			if (_keys.Count == 0) return 0f;
			if (time <= _keys[0].time) return _keys[0].value;
			for (int i = 1; i < _keys.Count; i++)
				if (time <= _keys[i].time)
				{
					Keyframe a = _keys[i - 1], b = _keys[i];
					float span = b.time - a.time;
					return span <= 0f ? b.value : a.value + (b.value - a.value) * (time - a.time) / span;
				}
			return _keys[_keys.Count - 1].value;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}

		public static AnimationCurve Constant(float timeStart, float timeEnd, float value) { return Linear(timeStart, value, timeEnd, value); }
		/// <summary>
		/// Gives a straight line here, while Unity's EaseInOut eases with flat tangents at both
		/// ends.
		/// </summary>
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) { return Linear(timeStart, valueStart, timeEnd, valueEnd); }
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	// Evaluates linearly between keys.
	[Serializable]
	public class Gradient
	{
		public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			GradientColorKey[] ck = colorKeys;
			if (ck.Length > 0)
			{
				c = ck[ck.Length - 1].color;
				if (time <= ck[0].time) c = ck[0].color;
				else for (int i = 1; i < ck.Length; i++)
					if (time <= ck[i].time) { c = Color.Lerp(ck[i - 1].color, ck[i].color, Mathf.InverseLerp(ck[i - 1].time, ck[i].time, time)); break; }
			}
			GradientAlphaKey[] ak = alphaKeys;
			if (ak.Length > 0)
			{
				float a = ak[ak.Length - 1].alpha;
				if (time <= ak[0].time) a = ak[0].alpha;
				else for (int i = 1; i < ak.Length; i++)
					if (time <= ak[i].time) { a = Mathf.Lerp(ak[i - 1].alpha, ak[i].alpha, Mathf.InverseLerp(ak[i - 1].time, ak[i].time, time)); break; }
				c.a = a;
			}
			return c;
		}
	}
}
