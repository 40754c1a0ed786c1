// Stand-in for the Unity engine (UnityEngine.Component, Behaviour, MonoBehaviour): no rendering, only what the game's code calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return ReferenceEquals(gameObject, null) ? null : gameObject.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		/// <summary>
		/// Unity marks this property obsolete as an error and throws if it is reached; this stub
		/// returns GetComponent&lt;Animation&gt;() instead.
		/// </summary>
		public Animation animation { get { return GetComponent<Animation>(); } }

		public bool CompareTag(string tag) { return gameObject.CompareTag(tag); }

		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public bool TryGetComponent<T>(out T component) { return gameObject.TryGetComponent(out component); }
		public Component[] GetComponents(Type type) { return gameObject.GetComponents(type); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public void GetComponents<T>(List<T> results) { gameObject.GetComponents(results); }
		public Component GetComponentInChildren(Type t) { return gameObject.GetComponentInChildren(t); }
		public Component GetComponentInChildren(Type t, bool includeInactive) { return gameObject.GetComponentInChildren(t, includeInactive); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type t) { return gameObject.GetComponentsInChildren(t); }
		public Component[] GetComponentsInChildren(Type t, bool includeInactive) { return gameObject.GetComponentsInChildren(t, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(List<T> results) { gameObject.GetComponentsInChildren(results); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { gameObject.GetComponentsInChildren(includeInactive, results); }
		public Component GetComponentInParent(Type t) { return gameObject.GetComponentInParent(t); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
		public T GetComponentInParent<T>(bool includeInactive) { return gameObject.GetComponentInParent<T>(includeInactive); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return gameObject.GetComponentsInParent<T>(includeInactive); }

		public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.BroadcastMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set { if (_enabled != value) { _enabled = value; Engine.onEnabledChanged(this); } }
		}

		public bool isActiveAndEnabled { get { return _enabled && !ReferenceEquals(gameObject, null) && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken, _started, _onEnableCalled;

		public bool useGUILayout { get; set; } = true;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.startCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			System.Reflection.MethodInfo m = Engine.findMethod(GetType(), methodName, value == null ? 0 : 1);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			IEnumerator routine = (IEnumerator)m.Invoke(this, value == null ? new object[0] : new[] { value });
			return Engine.startCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine) { Engine.stopCoroutines(this, c => c == routine); }
		public void StopCoroutine(IEnumerator routine) { Engine.stopCoroutines(this, c => c._routine == routine); }
		public void StopCoroutine(string methodName) { Engine.stopCoroutines(this, c => c._methodName == methodName); }
		public void StopAllCoroutines() { Engine.stopCoroutines(this, c => true); }

		public void Invoke(string methodName, float time) { Engine.invoke(this, methodName, time, -1f); }
		/// <summary>
		/// Unity throws for a nonzero repeatRate at or below 0.00001; this stub passes any rate on
		/// unchecked.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.invoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Engine.cancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Engine.cancelInvoke(this, methodName); }
		public bool IsInvoking() { return Engine.isInvoking(this, null); }
		public bool IsInvoking(string methodName) { return Engine.isInvoking(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
