/*
 * Plays a timed cutscene sound, optionally placed at a battle hero's pelvis, and keeps it looping
 * until the action ends. Trigger picks a sound group, either fixed or from the static
 * onGetHeroSoundGroup callback for diary entries. It filters the group's variations by trackName
 * and plays a random one: through MasterAudio in play mode, or through a local AudioSource via
 * PlayClip in the editor. End and Stop fade out or stop whichever of _currentVariation and _audio
 * was started.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CinemaDirector;
using DarkTonic.MasterAudio;

[ExecuteInEditMode]
[CutsceneItem("Audio", "Play Audio Timed", CutsceneItemGenre.ActorItem)]
public class PlayAudioTimed : CinemaGlobalAction
{
	/// <summary>
	/// Maps a hero name to a sound group name; it is consulted only for DairyEntry sounds, and a
	/// null or empty result cancels playback.
	/// </summary>
	public static Func<string, string> onGetHeroSoundGroup;
    private SoundGroupVariation _currentVariation;
    private AudioSource _audio;

    public PlayAudio.SoundType soundType;

    public string heroName;
    public string groupName;
    public string trackName;

	private void OnEnable()
	{
		// Items placed on a track named "Voiceover Track" are forced to the Voiceover type
		// whenever they are enabled, overriding the serialized value.
		if (transform.parent.name == "Voiceover Track")
		{
			soundType = PlayAudio.SoundType.Voiceover;
		}
	}

	public override void Trigger()
	{
		if (!AudioHelper.sfxEnabled)
		{
			return;
		}

		string groupNamePath = groupName;
		if (soundType == PlayAudio.SoundType.DairyEntry && onGetHeroSoundGroup != null)
		{
			groupNamePath = onGetHeroSoundGroup(heroName);
		}

		if (string.IsNullOrEmpty(groupNamePath))
		{
			return;
		}

		// With heroName set, the cutscene must be a BattleCutscene; a hero that is not yet set
		// silently skips the sound.
		if (!string.IsNullOrEmpty(heroName) && !(Cutscene as BattleCutscene).isHeroSet(heroName))
		{
			return;
		}
		if (!string.IsNullOrEmpty(heroName) && (Cutscene as BattleCutscene).isHeroSet(heroName))
		{
			Transform character = (Cutscene as BattleCutscene).getHeroObject(heroName);
			Transform pelvis = character.Find("pelvis");
			if(pelvis != null)
			{
				this.transform.position = pelvis.position;
			}
		}		
		if (Application.isPlaying)
		{	
			if(MasterAudio.GetGroupInfo(groupNamePath)!=null)
			{
				List<MasterAudio.AudioInfo> variations = MasterAudio.GetAllVariationsOfGroup(groupNamePath, true);
				List<MasterAudio.AudioInfo> variationsByTrack = variations.FindAll(variation => variation.Variation.name.ToLower().Contains(trackName.ToLower()));
				// Range is exclusive at the top, so with no matching variations it returns 0 and
				// the Count check below plays nothing; an empty trackName matches every variation.
				int variationIndex = UnityEngine.Random.Range(0,variationsByTrack.Count);
				if(variationsByTrack != null && variationsByTrack.Count > variationIndex)
				{
					_currentVariation = variationsByTrack[variationIndex].Variation;
					MasterAudio.PlaySound3DAndForget(groupNamePath, transform, true, 1f, null, 0f, variationsByTrack[variationIndex].Variation.name);
					// Looping is switched on after play starts so the clip lasts until End fades
					// it out.
					_currentVariation.VarAudio.loop = true;
				}
			}
		}
		else
		{
			MasterAudioGroup group = GameObject.Find(groupNamePath).GetComponent<MasterAudioGroup>();
			List<SoundGroupVariation> variations = group.groupVariations.FindAll(variation => variation.name.ToLower().Contains(trackName.ToLower()));
			int variationIndex = UnityEngine.Random.Range(0,variations.Count);
			if (variations != null && variations.Count > variationIndex)
			{
				AudioSource audioSource = variations[variationIndex].GetComponent<AudioSource>();
				PlayClip(audioSource.clip);
			}
		}
	}

	public override void Stop()
	{
		End();
	}

	public override void End()
	{

		if(_currentVariation != null)
		{
			_currentVariation.FadeOutNow(0.5f);
			_currentVariation.VarAudio.loop = false;
		}
		if(_audio != null)
		{
			_audio.loop = false;
			_audio.Stop();
		}
	}
	public void PlayClip (AudioClip clip)
	{
		_audio = GetComponent<AudioSource>();
		
		if(!_audio)
		{
			_audio = gameObject.AddComponent<AudioSource>();
			_audio.playOnAwake = false;
		}
		
		_audio.clip = clip;
		_audio.loop = true;
		_audio.Play();
	}
}
