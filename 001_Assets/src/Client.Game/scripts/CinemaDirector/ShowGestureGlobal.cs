/*
 * Timeline event that asks subscribers to show a gesture and, outside play mode, switches into
 * gesture edit mode. Trigger raises onShowGesture with the gesture name, its settings and whether
 * this is the last gesture in the chain, then raises onGetGesture. startEditMode and endEditMode
 * raise their events and toggle gestureInEditMode.
 */
using CinemaDirector;
using Game.Battle;
using Platform;
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[CutsceneItem("Gestures", "Show Gesture", CutsceneItemGenre.GlobalItem)]
public class ShowGestureGlobal : CinemaGlobalEvent
{
    public static event Action<string, Data.Battle.GestureChangedMeta, bool> onShowGesture;
    public static event Action onHideGesture;
    public static event Func<ISpecialGesture> onStartEditMode;
    public static event Func<ISpecialGesture> onGetGesture;
    public static event Action onEndEditMode;

    public bool isRandomGesture;
    public GestureType gestureType;
    [HideInInspector] 
    public Data.Battle.GestureChangedMeta gestureSettings;
    public ShowGestureGlobal nextGesture;

    public bool gestureInEditMode { get; set; }
    public List<string> randomGestures;

    public override void Initialize()
    {
        base.Initialize();
    }
    public override void Trigger()
    {
        gestureSettings = gestureSettings ?? new Data.Battle.GestureChangedMeta();
        if (gameObject.activeSelf && onShowGesture != null)
        {
            string gesture = gestureType.ToString();
            if (gestureType == GestureType.Free)
            {
                // Free resolves to either CircleFree or ClickFree, chosen at random on each
                // trigger.
                gesture = getRandomGesture(new List<string>() { Enum.GetName(typeof(GestureType), GestureType.CircleFree), Enum.GetName(typeof(GestureType), GestureType.ClickFree) });
            }
            // The last argument is true only when no nextGesture is linked.
            onShowGesture(gesture, gestureSettings, nextGesture == null);
        }
        if (!Application.isPlaying)
        {
            startEditMode();
        }
        if (onGetGesture != null)
        {
            // Its return value is discarded; only the side effects of the subscribers matter here.
            onGetGesture();
        }
    }

    public void startEditMode()
    {
        if (onStartEditMode != null)
        {
            onStartEditMode();
        }
        gestureInEditMode = true;
    }

    public void endEditMode()
    {
        if (onEndEditMode != null)
        {
            onEndEditMode();
        }
        gestureInEditMode = false;
    }

    string getRandomGesture(List<string> gestures)
    {
        // A null or empty list falls back to every GestureType name; any name containing
        // MultiSelect is then removed, and that removal changes the passed list itself.
        gestures = gestures == null || gestures.Count == 0 ? new List<string>(Enum.GetNames(typeof(GestureType))) : gestures;
        gestures.RemoveAll(gestureName=>gestureName.Contains(GestureType.MultiSelect.ToString()));
        return gestures[UnityEngine.Random.Range(0, gestures.Count)];
    }
}
