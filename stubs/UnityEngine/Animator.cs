// Stand-in for the Unity engine (UnityEngine.Animator and its state types): no controller runs; parameters are stored and
// read back, and the current state changes only through Play/CrossFade (its normalizedTime moves with game time, 1 a second).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

	public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

	public class AnimatorControllerParameter
	{
		public string name { get; set; }
		public int nameHash { get { return Animator.StringToHash(name); } }
		public AnimatorControllerParameterType type { get; set; }
		public float defaultFloat { get; set; }
		public int defaultInt { get; set; }
		public bool defaultBool { get; set; }
	}

	public struct AnimatorStateInfo
	{
		internal int _hash, _fullHash;
		internal float _normalizedTime, _length;

		public int fullPathHash { get { return _fullHash; } }
		public int shortNameHash { get { return _hash; } }
		public int nameHash { get { return _fullHash; } }
		public float normalizedTime { get { return _normalizedTime; } }
		public float length { get { return _length; } }
		public float speed { get { return 1f; } }
		public bool loop { get { return false; } }
		public int tagHash { get { return 0; } }

		public bool IsName(string name) { int h = Animator.StringToHash(name); return h == _hash || h == _fullHash; }
		public bool IsTag(string tag) { return false; }
	}

	public class RuntimeAnimatorController : Object
	{
		/// <summary>
		/// Always empty here; Unity lists the controller's clips.
		/// </summary>
		public AnimationClip[] animationClips { get { return new AnimationClip[0]; } }
	}

	public class Avatar : Object { }

	public class Animator : Behaviour
	{
		readonly Dictionary<int, AnimatorControllerParameter> _parameters = new Dictionary<int, AnimatorControllerParameter>();
		readonly Dictionary<int, object> _values = new Dictionary<int, object>();
		readonly Dictionary<Type, StateMachineBehaviour> _behaviours = new Dictionary<Type, StateMachineBehaviour>();
		readonly Dictionary<int, KeyValuePair<int, float>> _states = new Dictionary<int, KeyValuePair<int, float>>();   // layer -> (state hash, start time)

		public static int StringToHash(string name)
		{
			if (name == null) return 0;
			uint crc = 0xFFFFFFFF;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return (int)~crc;
		}

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public Avatar avatar { get; set; }
		public bool isInitialized { get { return true; } }
		public bool hasBoundPlayables { get { return false; } }
		public float speed { get; set; } = 1f;
		public bool applyRootMotion { get; set; }
		public AnimatorCullingMode cullingMode { get; set; }
		public AnimatorUpdateMode updateMode { get; set; }
		public int layerCount { get { return 1; } }
		public bool keepAnimatorControllerStateOnDisable { get; set; }

		public AnimatorControllerParameter[] parameters { get { return new List<AnimatorControllerParameter>(_parameters.Values).ToArray(); } }
		public int parameterCount { get { return _parameters.Count; } }

		void set(int id, string name, AnimatorControllerParameterType type, object value)
		{
			// Setting an unknown parameter adds it here; in Unity the controller fixes the list
			// and such a call only warns.
			if (!_parameters.ContainsKey(id)) _parameters[id] = new AnimatorControllerParameter { name = name ?? id.ToString(), type = type };
			_values[id] = value;
		}

		T get<T>(int id) { return _values.TryGetValue(id, out object v) && v is T t ? t : default(T); }

		public void SetBool(string name, bool value) { set(StringToHash(name), name, AnimatorControllerParameterType.Bool, value); }
		public void SetBool(int id, bool value) { set(id, null, AnimatorControllerParameterType.Bool, value); }
		public bool GetBool(string name) { return get<bool>(StringToHash(name)); }
		public bool GetBool(int id) { return get<bool>(id); }
		public void SetFloat(string name, float value) { set(StringToHash(name), name, AnimatorControllerParameterType.Float, value); }
		public void SetFloat(int id, float value) { set(id, null, AnimatorControllerParameterType.Float, value); }
		public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
		public float GetFloat(string name) { return get<float>(StringToHash(name)); }
		public float GetFloat(int id) { return get<float>(id); }
		public void SetInteger(string name, int value) { set(StringToHash(name), name, AnimatorControllerParameterType.Int, value); }
		public void SetInteger(int id, int value) { set(id, null, AnimatorControllerParameterType.Int, value); }
		public int GetInteger(string name) { return get<int>(StringToHash(name)); }
		public int GetInteger(int id) { return get<int>(id); }
		public void SetTrigger(string name) { set(StringToHash(name), name, AnimatorControllerParameterType.Trigger, true); }
		public void SetTrigger(int id) { set(id, null, AnimatorControllerParameterType.Trigger, true); }
		public void ResetTrigger(string name) { set(StringToHash(name), name, AnimatorControllerParameterType.Trigger, false); }
		public void ResetTrigger(int id) { set(id, null, AnimatorControllerParameterType.Trigger, false); }
		// Whether a trigger was set and not reset (no controller consumes it).
		public bool IsTriggerSet(string name) { return get<bool>(StringToHash(name)); }

		public void Play(string stateName) { Play(StringToHash(stateName), -1, 0f); }
		public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash) { Play(stateNameHash, -1, 0f); }
		public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, 0f); }
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			if (float.IsNegativeInfinity(normalizedTime) || float.IsNaN(normalizedTime)) normalizedTime = 0f;
			// Any hash is accepted, and a layer of -1 or lower is kept as layer 0; Unity warns and
			// keeps the current state when the hash names no state.
			_states[Math.Max(0, layer)] = new KeyValuePair<int, float>(stateNameHash, Time.time - normalizedTime);
		}

		public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
		public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName, layer); }
		public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) { Play(stateName, layer, normalizedTime); }
		public void CrossFade(int stateHashName, float transitionDuration) { Play(stateHashName); }
		public void CrossFade(int stateHashName, float transitionDuration, int layer) { Play(stateHashName, layer); }
		public void CrossFade(int stateHashName, float transitionDuration, int layer, float normalizedTime) { Play(stateHashName, layer, normalizedTime); }
		public void CrossFadeInFixedTime(string stateName, float transitionDuration) { Play(stateName); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (!_states.TryGetValue(layerIndex, out var s)) return new AnimatorStateInfo { _length = 1f };
			// normalizedTime counts game seconds since Play, less the given offset, against a
			// fixed length of 1, and never loops; in Unity it is the fraction of the state's real
			// length.
			return new AnimatorStateInfo { _hash = s.Key, _fullHash = s.Key, _normalizedTime = Time.time - s.Value, _length = 1f };
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
		public bool IsInTransition(int layerIndex) { return false; }
		/// <summary>
		/// Always false here; Unity answers true for a state the controller has.
		/// </summary>
		public bool HasState(int layerIndex, int stateID) { return false; }
		public float GetLayerWeight(int layerIndex) { return 1f; }
		public void SetLayerWeight(int layerIndex, float weight) { }
		/// <summary>
		/// Every name gives layer 0 here; Unity gives -1 for a name it lacks.
		/// </summary>
		public int GetLayerIndex(string layerName) { return 0; }
		public string GetLayerName(int layerIndex) { return "Base Layer"; }
		/// <summary>
		/// Does nothing; Unity advances the animator by deltaTime.
		/// </summary>
		public void Update(float deltaTime) { }
		public void Rebind() { _values.Clear(); _states.Clear(); }

		// One instance of each StateMachineBehaviour type asked for, kept by this animator.
		public T GetBehaviour<T>() where T : StateMachineBehaviour
		{
			// Unity gives null when the controller holds no such behaviour; here only an abstract
			// T gives null.
			if (!_behaviours.TryGetValue(typeof(T), out StateMachineBehaviour b) && !typeof(T).IsAbstract)
				_behaviours[typeof(T)] = b = ScriptableObject.CreateInstance<T>();
			return (T)b;
		}

		public T[] GetBehaviours<T>() where T : StateMachineBehaviour { T b = GetBehaviour<T>(); return b == null ? new T[0] : new[] { b }; }
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, Animations.AnimatorControllerPlayable controller) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, Animations.AnimatorControllerPlayable controller) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, Animations.AnimatorControllerPlayable controller) { }
		public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
		public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
	}
}
