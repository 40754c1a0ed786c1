/*
 * Pools one instance per gesture kind and drives the single gesture on screen, held in
 * currentGesture. init subscribes to dispatcher events for fail lock, enabling, show/hide and shot
 * pause/resume. In play mode it also tries to build every GestureType except Free from prefabs,
 * with MultiSelect mapped to the scene's selector2D. loadGesture picks a pooled or new instance,
 * places it under gestureParentObj and makes it current. Each gesture reports success, data or
 * hide completion back here, where this view raises its own events, dispatches
 * "gesture_success"/"gesture_close" and clears currentGesture. Call init before loadGesture;
 * shutdown removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using Core;
using Data.GameObjects;
using Game;
using Game.Battle;
using Platform;
using UnityEngine;

[ExecuteInEditMode]
public class GestureManagerView : MonoBehaviour
{
	/// <summary>
	/// The GestureType member name replaces {0}, and createGesture also names the instance with it.
	/// </summary>
	public const string GesturesPath = "GUI/Gesture/{0}";

	public Transform gestureParentObj;

	public Color successGestureColor;
	public Color failGestureColor;

	/// <summary>
	/// Stands in for the MultiSelect prefab; loadGesture never repositions it and hideComplete
	/// never pools it.
	/// </summary>
	public GestureMultiSelect2D selector2D;

	private IParticlePlayer _particlePlayer;
	private IEventDispatcher _eventDispatcher;
	private IResourceManager _resourceManager;

	/// <summary>
	/// Set from the bool payload of "gesture_lock_fail"; while true, gestureFail does nothing, and
	/// GestureClick also reads it to clamp its pointer and demand a 0.9 score.
	/// </summary>
	[HideInInspector]
	public bool tutorialLockGestureFail;

	/// <summary>
	/// While false, completion, data and fail callbacks are dropped, so currentGesture stays set.
	/// </summary>
	[HideInInspector]
	public bool gestureEnable = true;

	private bool _isGestureInEditMode = false;

	/// <summary>
	/// Keyed by GestureType name; holds null where a prefab failed to load, which loadGesture then
	/// retries through createGesture.
	/// </summary>
	private Dictionary<string, ISpecialGesture> _gesturesHash = new Dictionary<string, ISpecialGesture>();

	public event Action<float> onGestureComplete;
	public event Action<object> onGestureData;

	public ISpecialGesture currentGesture { get; private set; }

	public void init(IParticlePlayer particlePlayer, IEventDispatcher eventDispatcher, IResourceManager resourceManager)
	{
		_particlePlayer = particlePlayer;
		_eventDispatcher = eventDispatcher;
		_resourceManager = resourceManager;

		_eventDispatcher.addEventListener("gesture_lock_fail", changeLockGestureFail);
		_eventDispatcher.addEventListener("gesture_enabled", changeGestureEnabled);

		_eventDispatcher.addEventListener("gesture_show", gestureShow);
		_eventDispatcher.addEventListener("gesture_hide", gestureHide);

		_eventDispatcher.addEventListener("shot_paused", pauseShot);
		_eventDispatcher.addEventListener("shot_played", resumeShot);

		// Outside play mode nothing is pre-built; loadGesture creates instances on demand and does
		// not store them in _gesturesHash.
		if (Application.isPlaying)
		{
			createAllGestures();
		}

		// Lets other code query currentGesture through a static hook; shutdown removes it.
		ShowGestureGlobal.onGetGesture += getCurrentGesture;
	}

	public void shutdown()
	{
		// A null dispatcher means init never ran, so only the static hook is removed.
		if (_eventDispatcher != null)
		{
			_eventDispatcher.removeEventListener("gesture_lock_fail", changeLockGestureFail);
			_eventDispatcher.removeEventListener("gesture_enabled", changeGestureEnabled);

			_eventDispatcher.removeEventListener("gesture_show", gestureShow);
			_eventDispatcher.removeEventListener("gesture_hide", gestureHide);

			_eventDispatcher.removeEventListener("shot_paused", pauseShot);
			_eventDispatcher.removeEventListener("shot_played", resumeShot);
		}

		ShowGestureGlobal.onGetGesture -= getCurrentGesture;
	}

	private void createAllGestures()
	{
		var gestureNames = Enum.GetNames(typeof(GestureType));
		for (var i = 0; i < gestureNames.Length; i++)
		{
			if (gestureNames[i] == GestureType.Free.ToString())
			{
				continue;
			}
			var newGesture = createGesture(gestureNames[i]);
			// The indexer overwrites instead of throwing, and it can store null.
			_gesturesHash[gestureNames[i]] = newGesture;
		}
	}

	private ISpecialGesture createGesture(string gestureName)
	{
		ISpecialGesture newGesture = null;
		if (gestureName == GestureType.MultiSelect.ToString())
		{
			newGesture = selector2D;
		}
		else
		{
			var gesturePrefab = _resourceManager.getResource<GameObject>(string.Format(GesturesPath, gestureName));
			// A missing prefab returns null with no handlers attached.
			if (gesturePrefab == null) return null;

			var gestureObj = Instantiate(gesturePrefab);
			gestureObj.name = gestureName;
			newGesture = gestureObj.GetComponent<ISpecialGesture>();
			// This manager's transform serves as the inactive pool; loadGesture moves instances
			// under gestureParentObj.
			gestureObj.transform.SetParent(transform, false);
			gestureObj.SetActive(false);
		}

		if (newGesture != null)
		{
			newGesture.onGestureComplete += gestureComplete;
			newGesture.onGestureData += gestureData;
			newGesture.onHideComplete += hideComplete;
		}
		return newGesture;
	}

	private ISpecialGesture getCurrentGesture()
	{
		return currentGesture;
	}

	/// <summary>
	/// Returns null, leaving currentGesture unchanged, only when a non-MultiSelect gesture cannot
	/// be created. MultiSelect skips reset, parenting, placement and scaling.
	/// </summary>
	public ISpecialGesture loadGesture(string gestureName, Vector2 position, Vector3 scale, bool isLast)
	{
		ISpecialGesture newGesture = null;

		if (gestureName == GestureType.MultiSelect.ToString())
		{
			newGesture = selector2D;
		}
		else
		{
			_gesturesHash.TryGetValue(gestureName, out newGesture);
			if (newGesture == null)
			{
				newGesture = createGesture(gestureName);
				if (newGesture == null) return null;
			}

			newGesture.resetGesture();

			newGesture.gestureRectTransform.SetParent(gestureParentObj, false);

			// A zero position keeps the prefab's own anchoredPosition, so the exact origin cannot
			// be requested.
			if (position != Vector2.zero)
			{
				newGesture.gestureRectTransform.anchoredPosition = position;
			}

			newGesture.gestureRectTransform.localScale = scale;
			newGesture.gestureRectTransform.gameObject.SetActive(true);
		}

		newGesture.animateShow();
		currentGesture = newGesture;

		return newGesture;
	}

	/// <summary>
	/// Активация жеста в момент начала когда меняющий элемент выходит на нужную позицию
	/// </summary>
	public void startGesture()
	{
		// Dispatched immediately, before the gesture starts. The name is the enum name set in
		// createGesture. Requires a current gesture.
		if (_eventDispatcher != null)
		{
			_eventDispatcher.executeEventImmediately("gesture_showed", currentGesture is GestureMultiSelect2D ? "MultiSelect" :  currentGesture.gestureRectTransform.name);
		}
		currentGesture.startGesture();
	}

	public void endGestureTime(object param)
	{
		if (_isGestureInEditMode)
		{
			return;
		}
		// A non-null param must be the current gesture, so a stale timeout from an earlier gesture
		// is ignored; null applies to whatever is current.
		if (param != null && (param as ISpecialGesture) != currentGesture)
		{
			return;
		}
		if (currentGesture != null)
		{
			gestureFail();
		}
	}

	private void gestureComplete(float result)
	{
		if (!gestureEnable)
		{
			return;
		}

		// Listeners are notified even when currentGesture is null, but the event, particle and
		// stop steps then do not run.
		if (onGestureComplete != null)
		{
			onGestureComplete(result);
		}

		if (currentGesture == null) return;

		if (_eventDispatcher != null)
		{
			_eventDispatcher.executeEvent("gesture_success", currentGesture.gestureRectTransform.name);
		}
		
		// The success particle is spawned only in play mode, at the gesture's rect.
		if (Application.isPlaying && currentGesture.successParticle != null)
		{
			var particle = Instantiate(currentGesture.successParticle);

			_particlePlayer.playParticle(particle, currentGesture.gestureRectTransform);
		}

		stopGesture(true);
	}

	private void gestureFail()
	{
		if (!gestureEnable)
		{
			return;
		}

		if (tutorialLockGestureFail)
		{
			return;
		}

		var time = 0f;
		if (Application.isPlaying && currentGesture.failParticle != null)
		{
			var particle = Instantiate(currentGesture.failParticle);

			_particlePlayer.playParticle(particle, currentGesture.gestureRectTransform);
			time = particle.startLifetime;
		}

		stopGesture(false);
	}

	/// <summary>
	/// Unlike gestureComplete, this checks for a missing gesture or rect and sends an empty name in
	/// that case.
	/// </summary>
	private void gestureData(object obj)
	{
		if (!gestureEnable)
		{
			return;
		}

		if (onGestureData != null)
		{
			onGestureData(obj);
		}

		if (_eventDispatcher != null)
		{
			_eventDispatcher.executeEvent("gesture_success", currentGesture != null && currentGesture.gestureRectTransform != null ? currentGesture.gestureRectTransform.name : string.Empty);
		}
		stopGesture(true);
	}

	/// <summary>
	/// Убитие жеста: результат, которого не хватит, чтобы еще что-то докликать.
	/// </summary>
	/// <param name="isSuccess">Was success</param>
	public void stopGesture(bool isSuccess)
	{
		// This only sends "gesture_close" and clears currentGesture; it does not hide the gesture
		// object.
		if (currentGesture == null)
		{
			return;
		}

		if (_eventDispatcher != null)
		{
			_eventDispatcher.executeEvent("gesture_close", null);
		}

		currentGesture = null;
	}

	/// <summary>
	/// Скрытие жеста с коллбечком после завершения анимации скрытия
	/// </summary>
	public void hideGesture()
	{
		if (currentGesture == null)
		{
			return;
		}
		// currentGesture stays set here; only stopGesture on this view clears it.
		currentGesture.stopGesture();
	}

	//Коллбэк после завершения анимации скрытия
	private void hideComplete(ISpecialGesture gesture)
	{
		// The exact-type check leaves the scene-owned 2D selector in place.
		if (gesture.GetType() == typeof(GestureMultiSelect2D))
		{
			return;
		}

		// In play mode the instance returns inactive to the pool. In edit mode it is destroyed,
		// since nothing pools it there.
		if (Application.isPlaying)
		{
			gesture.gestureRectTransform.SetParent(transform, false);
			gesture.gestureRectTransform.gameObject.SetActive(false);
		}
		else
		{
			DestroyImmediate(gesture.gestureRectTransform.gameObject);
		}
	}

	private void changeLockGestureFail(object value)
	{
		// The payload is unboxed directly, so anything other than a bool throws.
		tutorialLockGestureFail = (bool)value;
	}

	private void changeGestureEnabled(object value)
	{
		gestureEnable = (bool)value;
	}

	private void gestureShow(object value)
	{
		// This toggles visibility only; no animation runs and currentGesture is unchanged.
		if (currentGesture != null && currentGesture.gestureRectTransform != null)
		{
			currentGesture.gestureRectTransform.gameObject.SetActive(true);
		}
	}

	private void gestureHide(object value)
	{
		if (currentGesture != null && currentGesture.gestureRectTransform != null)
		{
			currentGesture.gestureRectTransform.gameObject.SetActive(false);
		}
	}



	private void resumeShot(object data)
	{
		if (currentGesture != null)
		{
			currentGesture.resume();
		}
	}

	private void pauseShot(object data)
	{
		if (currentGesture != null)
		{
			currentGesture.pause();
		}
	}
}
