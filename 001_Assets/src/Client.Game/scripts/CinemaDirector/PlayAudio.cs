/*
 * Cutscene event that plays a MasterAudio group at this object's transform without keeping a
 * handle to it. For DairyEntry the group name comes from the onGetHeroSoundGroups subscriber,
 * which receives heroName.
 */
using System;
using CinemaDirector;
using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// Звук в катсцене: группа MasterAudio, для DairyEntry - группа героя (onGetHeroSoundGroups по имени героя)
/// </summary>
[CutsceneItem("Audio", "Play Audio", CutsceneItemGenre.GlobalItem)]
public class PlayAudio : CinemaGlobalEvent
{
	public enum SoundType
	{
		Sound,
		Voiceover,
		DairyEntry
	}

	public static event Func<string, string> onGetHeroSoundGroups;

	public SoundType soundType;
	public string heroName;
	public string groupName;

	public override void Trigger()
	{
		string groupNamePath = groupName;
		// With no subscriber, a DairyEntry plays groupName as set. A null or empty name from
		// either source skips playback.
		if (soundType == SoundType.DairyEntry && onGetHeroSoundGroups != null)
		{
			groupNamePath = onGetHeroSoundGroups(heroName);
		}

		if (string.IsNullOrEmpty(groupNamePath))
		{
			return;
		}

		MasterAudio.PlaySound3DAndForget(groupNamePath, transform);
	}
}
