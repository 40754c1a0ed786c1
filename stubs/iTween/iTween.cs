// Stand-in for iTween (the third-party tween plugin by Bob Berkebile): only the members the game calls.
// As in the plugin, a tween is an iTween component added to the target object; each frame it moves its value
// from 'from' to 'to' over 'time' (after 'delay', eased by 'easetype', on unscaled time with 'ignoretimescale'),
// sends 'onupdate' with the value, and 'oncomplete' (with 'oncompleteparams') at the end, then removes itself.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, easeInQuart, easeOutQuart,
		easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint, easeInSine, easeOutSine, easeInOutSine, easeInExpo,
		easeOutExpo, easeInOutExpo, easeInCirc, easeOutCirc, easeInOutCirc, linear, spring, easeInBounce, easeOutBounce,
		easeInOutBounce, easeInBack, easeOutBack, easeInOutBack, easeInElastic, easeOutElastic, easeInOutElastic, punch
	}

	public enum LoopType { none, loop, pingPong }

	private enum Kind { Value, Move, Scale, RotateAdd, Punch, Shake }

	public string _name;

	private Kind _kind;
	private Hashtable _args;
	private float _time;
	private float _delay;
	private float _elapsed;
	private bool _ignoreTimeScale;
	private bool _isLocal;
	private bool _started;
	private EaseType _easeType = EaseType.easeOutExpo;
	private LoopType _loopType = LoopType.none;
	private object _from;
	private object _to;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hashTable = new Hashtable(args.Length / 2);
		// An odd last argument is dropped silently here, whereas iTween logs an error and returns
		// null when the count is odd.
		for (int i = 0; i + 1 < args.Length; i += 2)
			hashTable[((string)args[i]).ToLowerInvariant()] = args[i + 1];
		return hashTable;
	}

	public static void ValueTo(GameObject target, Hashtable args) { launch(target, args, Kind.Value); }
	public static void MoveTo(GameObject target, Hashtable args) { launch(target, args, Kind.Move); }
	public static void ScaleTo(GameObject target, Hashtable args) { launch(target, args, Kind.Scale); }
	public static void RotateAdd(GameObject target, Hashtable args) { launch(target, args, Kind.RotateAdd); }
	public static void PunchScale(GameObject target, Hashtable args) { launch(target, args, Kind.Punch); }
	public static void ShakePosition(GameObject target, Hashtable args) { launch(target, args, Kind.Shake); }

	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
			tween.dispose();
	}

	public static void Stop(GameObject target, bool includechildren)
	{
		Stop(target);
		if (!includechildren)
			return;
		foreach (Transform child in target.transform)
			Stop(child.gameObject, true);
	}

	public static void StopByName(GameObject target, string name)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
			if (tween._name == name)
				tween.dispose();
	}

	private static void launch(GameObject target, Hashtable args, Kind kind)
	{
		Hashtable lowered = new Hashtable();
		foreach (DictionaryEntry e in args)
			lowered[((string)e.Key).ToLowerInvariant()] = e.Value;

		iTween tween = target.AddComponent<iTween>();
		tween._kind = kind;
		tween._args = lowered;
		tween._name = lowered["name"] as string;
		tween._time = lowered.Contains("time") ? Convert.ToSingle(lowered["time"]) : 1f;
		tween._delay = lowered.Contains("delay") ? Convert.ToSingle(lowered["delay"]) : 0f;
		tween._ignoreTimeScale = lowered.Contains("ignoretimescale") && (bool)lowered["ignoretimescale"];
		tween._isLocal = lowered.Contains("islocal") && (bool)lowered["islocal"];
		if (lowered.Contains("easetype"))
			tween._easeType = lowered["easetype"] is EaseType ease ? ease : (EaseType)Enum.Parse(typeof(EaseType), lowered["easetype"].ToString());
		if (lowered.Contains("looptype"))
			tween._loopType = (LoopType)lowered["looptype"];
		if (lowered.Contains("speed") && !lowered.Contains("time"))
			tween._time = 0f; // the distance is known only at the start
	}

	private void Update()
	{
		// a component added by hand (not by a tween call) carries no tween
		if (_args == null)
			return;

		float dt = _ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (_delay > 0f)
		{
			_delay -= dt;
			if (_delay > 0f)
				return;
			dt = -_delay;
		}

		if (!_started)
		{
			_started = true;
			begin();
			send("onstart", null);
		}

		_elapsed += dt;
		float percentage = _time <= 0f ? 1f : Mathf.Clamp01(_elapsed / _time);
		apply(percentage);

		if (percentage < 1f)
			return;

		if (_loopType == LoopType.loop)
		{
			_elapsed = 0f;
			return;
		}
		if (_loopType == LoopType.pingPong)
		{
			object swap = _from;
			_from = _to;
			_to = swap;
			_elapsed = 0f;
			return;
		}

		send("oncomplete", _args["oncompleteparams"]);
		dispose();
	}

	private void begin()
	{
		Transform t = transform;
		switch (_kind)
		{
			case Kind.Value:
				_from = _args["from"];
				_to = _args["to"];
				if (_from is int || _from is double) _from = Convert.ToSingle(_from);
				if (_to is int || _to is double) _to = Convert.ToSingle(_to);
				break;
			case Kind.Move:
				_from = _isLocal ? t.localPosition : t.position;
				_to = axes((Vector3)_from, "position");
				break;
			case Kind.Scale:
				_from = t.localScale;
				_to = axes(t.localScale, "scale");
				break;
			case Kind.RotateAdd:
				_from = t.localEulerAngles;
				_to = (Vector3)_from + axes(Vector3.zero, "amount");
				break;
			case Kind.Punch:
			case Kind.Shake:
				_from = _kind == Kind.Punch ? t.localScale : (_isLocal ? t.localPosition : t.position);
				_to = axes(Vector3.zero, "amount");
				break;
		}

		if (_args.Contains("speed") && !_args.Contains("time") && _to is Vector3 && _from is Vector3)
		{
			float distance = Vector3.Distance((Vector3)_from, (Vector3)_to);
			_time = distance / Convert.ToSingle(_args["speed"]);
		}
	}

	// the target vector: the one given under 'key', or the start one with the axes given as x, y, z
	private Vector3 axes(Vector3 start, string key)
	{
		Vector3 v = _args.Contains(key) ? (_args[key] is Transform tr ? (key == "scale" ? tr.localScale : tr.position) : (Vector3)_args[key]) : start;
		if (_args.Contains("x")) v.x = Convert.ToSingle(_args["x"]);
		if (_args.Contains("y")) v.y = Convert.ToSingle(_args["y"]);
		if (_args.Contains("z")) v.z = Convert.ToSingle(_args["z"]);
		return v;
	}

	private void apply(float percentage)
	{
		float k = ease(_easeType, percentage);
		Transform t = transform;
		switch (_kind)
		{
			case Kind.Value:
				send("onupdate", interpolate(_from, _to, k));
				break;
			case Kind.Move:
				if (_isLocal) t.localPosition = Vector3.LerpUnclamped((Vector3)_from, (Vector3)_to, k);
				else t.position = Vector3.LerpUnclamped((Vector3)_from, (Vector3)_to, k);
				send("onupdate", null);
				break;
			case Kind.Scale:
				t.localScale = Vector3.LerpUnclamped((Vector3)_from, (Vector3)_to, k);
				send("onupdate", null);
				break;
			case Kind.RotateAdd:
				t.localEulerAngles = Vector3.LerpUnclamped((Vector3)_from, (Vector3)_to, k);
				send("onupdate", null);
				break;
			// Punch and Shake send no onupdate in this stub, whereas iTween sends it every frame
			// for every kind of tween.
			case Kind.Punch:
				t.localScale = (Vector3)_from + (Vector3)_to * (percentage >= 1f ? 0f : Mathf.Sin(percentage * Mathf.PI * 4f) * (1f - percentage));
				break;
			case Kind.Shake:
				Vector3 shake = (Vector3)_to * (1f - percentage);
				Vector3 offset = percentage >= 1f ? Vector3.zero : new Vector3(UnityEngine.Random.Range(-shake.x, shake.x), UnityEngine.Random.Range(-shake.y, shake.y), UnityEngine.Random.Range(-shake.z, shake.z));
				if (_isLocal) t.localPosition = (Vector3)_from + offset;
				else t.position = (Vector3)_from + offset;
				break;
		}
	}

	private static object interpolate(object from, object to, float k)
	{
		if (from is float f) return Mathf.LerpUnclamped(f, (float)to, k);
		if (from is Vector3 v3) return Vector3.LerpUnclamped(v3, (Vector3)to, k);
		if (from is Vector2 v2) return Vector2.LerpUnclamped(v2, (Vector2)to, k);
		if (from is Color c) return Color.LerpUnclamped(c, (Color)to, k);
		if (from is Rect r)
		{
			Rect e = (Rect)to;
			return new Rect(Mathf.LerpUnclamped(r.x, e.x, k), Mathf.LerpUnclamped(r.y, e.y, k), Mathf.LerpUnclamped(r.width, e.width, k), Mathf.LerpUnclamped(r.height, e.height, k));
		}
		return to;
	}

	// sends the callback named under 'key' to its target (key + "target", else this object); an Action is called
	private void send(string key, object value)
	{
		object callback = _args[key];
		if (callback == null)
			return;
		if (callback is Action action)
		{
			action();
			return;
		}
		if (callback is Action<object> actionWithValue)
		{
			actionWithValue(value);
			return;
		}
		GameObject target = _args[key + "target"] as GameObject ?? gameObject;
		target.SendMessage((string)callback, value, SendMessageOptions.DontRequireReceiver);
	}

	private void dispose()
	{
		enabled = false;
		Destroy(this);
	}

	private static float ease(EaseType type, float t)
	{
		const float s = 1.70158f;
		switch (type)
		{
			case EaseType.linear: return t;
			case EaseType.easeInQuad: return t * t;
			case EaseType.easeOutQuad: return -t * (t - 2f);
			case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : -2f * t * t + 4f * t - 1f;
			case EaseType.easeInCubic: return t * t * t;
			case EaseType.easeOutCubic: t -= 1f; return t * t * t + 1f;
			case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f + 4f * (t - 1f) * (t - 1f) * (t - 1f);
			case EaseType.easeInQuart: return t * t * t * t;
			case EaseType.easeOutQuart: t -= 1f; return 1f - t * t * t * t;
			case EaseType.easeInOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - 8f * (t - 1f) * (t - 1f) * (t - 1f) * (t - 1f);
			case EaseType.easeInQuint: return t * t * t * t * t;
			case EaseType.easeOutQuint: t -= 1f; return t * t * t * t * t + 1f;
			case EaseType.easeInOutQuint: return t < 0.5f ? 16f * t * t * t * t * t : 1f + 16f * (t - 1f) * (t - 1f) * (t - 1f) * (t - 1f) * (t - 1f);
			case EaseType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
			case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
			case EaseType.easeInOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
			case EaseType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
			case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case EaseType.easeInOutExpo:
				if (t <= 0f || t >= 1f) return t;
				return t < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * t - 10f) : 1f - 0.5f * Mathf.Pow(2f, -20f * t + 10f);
			case EaseType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
			case EaseType.easeOutCirc: t -= 1f; return Mathf.Sqrt(1f - t * t);
			case EaseType.easeInOutCirc: return t < 0.5f ? 0.5f * (1f - Mathf.Sqrt(1f - 4f * t * t)) : 0.5f * (Mathf.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
			case EaseType.easeInBack: return t * t * ((s + 1f) * t - s);
			case EaseType.easeOutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
			case EaseType.easeInOutBack:
				float s2 = s * 1.525f;
				return t < 0.5f ? 2f * t * t * ((s2 + 1f) * 2f * t - s2) : 0.5f * ((2f * t - 2f) * (2f * t - 2f) * ((s2 + 1f) * (2f * t - 2f) + s2) + 2f);
			case EaseType.easeOutBounce: return bounce(t);
			case EaseType.easeInBounce: return 1f - bounce(1f - t);
			case EaseType.easeInOutBounce: return t < 0.5f ? (1f - bounce(1f - 2f * t)) * 0.5f : bounce(2f * t - 1f) * 0.5f + 0.5f;
			case EaseType.easeInElastic: return t <= 0f || t >= 1f ? t : -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * (2f * Mathf.PI) / 0.3f);
			case EaseType.easeOutElastic: return t <= 0f || t >= 1f ? t : Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - 0.075f) * (2f * Mathf.PI) / 0.3f) + 1f;
			case EaseType.easeInOutElastic:
				if (t <= 0f || t >= 1f) return t;
				return t < 0.5f ? -0.5f * Mathf.Pow(2f, 20f * t - 10f) * Mathf.Sin((20f * t - 11.125f) * Mathf.PI / 4.5f)
					: Mathf.Pow(2f, -20f * t + 10f) * Mathf.Sin((20f * t - 11.125f) * Mathf.PI / 4.5f) * 0.5f + 1f;
			case EaseType.spring: return (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
			case EaseType.punch: return t >= 1f ? 0f : Mathf.Sin(t * Mathf.PI * 4f) * (1f - t);
		}
		return t;
	}

	private static float bounce(float t)
	{
		if (t < 1f / 2.75f) return 7.5625f * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}
}
