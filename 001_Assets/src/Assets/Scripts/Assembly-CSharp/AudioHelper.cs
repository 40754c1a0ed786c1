/*
 * Static helper over MasterAudio. Sound group prefabs are loaded from Resources by name,
 * instantiated under a given parent or a persistent root, tracked in a dictionary and destroyed on
 * unload. Volumes are clamped to 0..1. GUI and 3D sounds are skipped when the effects volume is
 * zero or the mute event has fired.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Platform.Storage;
using UnityEngine;

// Звук игры через MasterAudio: группы звуков (префабы из Resources) грузятся и выгружаются по имени,
// громкость музыки и эффектов, события звука (выключить/включить звуки, музыка экрана)
public static class AudioHelper
{
    private const string LogTag = "AudioHelper";

    // папка префабов групп звуков в Resources
    private const string AudioGroupsPath = "Audio";
    private const string DynamicGroupName = "DynamicSoundGroup";

    private const string MuteEvent = "MuteSounds";
    private const string UnmuteEvent = "UnmuteSounds";

    public enum AudioEventType
    {
        General,
        MusicEvent,
    }

    /// <summary>
    /// Keyed by group name. A name present here is not loaded again until unloadAudioGroup removes
    /// it.
    /// </summary>
    private static readonly Dictionary<string, GameObject> _loadedGroups = new Dictionary<string, GameObject>();

    private static float _musicVolume = 1f;
    private static float _sfxVolume = 1f;
    private static bool _muted;
    private static GameObject _root;

    /// <summary>
    /// False when the volume is 0 or the game is muted. For example, volume 0.5 after the mute
    /// event gives false.
    /// </summary>
    public static bool sfxEnabled { get { return _sfxVolume > 0f && !_muted; } }

    // последнее событие музыки: какая музыка играет
    public static string currentMusicEvent { get; private set; }

    public static void fireAudioEvent(string eventName, AudioEventType type)
    {
        // Music events only record the name and never change the mute state.
        if (type == AudioEventType.MusicEvent)
        {
            currentMusicEvent = eventName;
            return;
        }

        // Any other general event name is ignored.
        if (eventName == MuteEvent)
        {
            _muted = true;
        }
        else if (eventName == UnmuteEvent)
        {
            _muted = false;
        }
    }

    public static void changeMusicVolume(float volume)
    {
        // Out-of-range input is clamped: 1.5 becomes 1 and -0.2 becomes 0.
        _musicVolume = Mathf.Clamp01(volume);
    }

    public static void changeSFXVolume(float volume)
    {
        _sfxVolume = Mathf.Clamp01(volume);
    }

    public static void playGUISounds(string soundName)
    {
        if (!sfxEnabled || string.IsNullOrEmpty(soundName))
        {
            return;
        }

        // Played at the persistent root transform, which is created on first use, at the effects
        // volume.
        MasterAudio.PlaySound3DAndForget(soundName, root.transform, false, _sfxVolume);
    }

    public static void play3DSounds(string groupName, string variationName, Transform source)
    {
        if (!sfxEnabled || source == null)
        {
            return;
        }

        MasterAudio.PlaySound3DAtTransform(groupName, source, _sfxVolume, null, 0f, variationName);
    }

    // Загружает группу звуков (префаб path/groupName, по умолчанию из папки Audio) под parent или под общий объект звука
    public static void loadAudioGroup(string groupName, string path = null, Transform parent = null)
    {
        // An empty name or an already loaded group returns without any change.
        if (string.IsNullOrEmpty(groupName) || _loadedGroups.ContainsKey(groupName))
        {
            return;
        }

        // The resource path is path/groupName, or Audio/groupName when no path is given.
        GameObject prefab = Resources.Load<GameObject>(FileUtility.appendToPath(string.IsNullOrEmpty(path) ? AudioGroupsPath : path, groupName));
        if (prefab == null)
        {
            Debug.LogWarning(LogTag + ": audio group not found: " + groupName);
            return;
        }

        GameObject group = Object.Instantiate(prefab, parent != null ? parent : root.transform);
        // Renaming drops Unity's "(Clone)" suffix, so the object carries the group name.
        group.name = groupName;
        _loadedGroups.Add(groupName, group);

        // A prefab carrying a DynamicSoundGroupCreator gets its items created right after
        // instantiation.
        DynamicSoundGroupCreator creator = group.GetComponent<DynamicSoundGroupCreator>();
        if (creator != null)
        {
            creator.CreateItems();
        }
    }

    // Загружает группу звуков под объект динамических групп (createDynamicGroup)
    public static void loadSoundGroup(this Transform parent, string groupName)
    {
        loadAudioGroup(groupName, null, parent);
    }

    public static void unloadAudioGroup(string groupName)
    {
        GameObject group;
        if (string.IsNullOrEmpty(groupName) || !_loadedGroups.TryGetValue(groupName, out group))
        {
            return;
        }

        // The entry is removed first so a later load can recreate the group. The group's playing
        // sounds are stopped before the object is destroyed.
        _loadedGroups.Remove(groupName);
        MasterAudio.StopAllOfSound(groupName);
        // The object may already be destroyed, for example together with its parent; Unity's null
        // check then skips Destroy.
        if (group != null)
        {
            Object.Destroy(group);
        }
    }

    // Объект динамических групп звуков под parent (один на parent)
    public static GameObject createDynamicGroup(Transform parent)
    {
        // An existing child with this name is reused, so repeated calls for the same parent return
        // one object.
        Transform existing = parent.Find(DynamicGroupName);
        if (existing != null)
        {
            return existing.gameObject;
        }

        var dynamicGroup = new GameObject(DynamicGroupName);
        dynamicGroup.transform.SetParent(parent, false);
        dynamicGroup.AddComponent<DynamicSoundGroupCreator>();
        return dynamicGroup;
    }

    private static GameObject root
    {
        get
        {
            // Created lazily and kept across scene loads. Unity's == null also catches a destroyed
            // root, which is then recreated.
            if (_root == null)
            {
                _root = new GameObject("Audio");
                Object.DontDestroyOnLoad(_root);
            }
            return _root;
        }
    }
}
