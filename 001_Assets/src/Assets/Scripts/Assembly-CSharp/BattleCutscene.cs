/*
 * Battle cutscene component that, outside play mode, fills per-hero weapon settings from the
 * children of the animation track. At start, it hooks each animation event to the camera settings
 * of the shot at the same place in firetime order. While running, it calls onCheckLast once, near
 * the end of playback, and it reports its own destruction through onDestroy. Hero lookups search
 * the cutscene's transform tree by name.
 */
using System;
using System.Collections.Generic;
using Platform;
using CinemaDirector;
using UnityEngine;

[ExecuteInEditMode]
public class BattleCutscene : Cutscene
{
	public const float FaderShowTime = 0.2f;
	public const float FaderHideTime = 0.2f;
	private const string AnimationTrackName = "AnimationTrack";
	public Action<BattleCutscene> onDestroy;
	public event Action onCheckLast;

	/// <summary>
	/// A child whose lowercased name contains either substring is not treated as a hero, so "Main
	/// Camera" is skipped.
	/// </summary>
	private readonly string[] reserveTrackObjectsName = new[] { "camera", "tracks" };

	public HeroesWeaponSettings[] heroesSettings = new HeroesWeaponSettings[0];

	private bool _isLastChecked = false;

	private void Awake()
	{
		// Runs only in the editor, and only when no settings exist, so settings that were already
		// saved are kept.
		if (!Application.isPlaying && heroesSettings.Length == 0)
		{
			var heroes = getHeroesList();
			heroesSettings = new HeroesWeaponSettings[heroes.Length];
			for (var i = 0; i < heroes.Length; i++)
			{
				heroesSettings[i] = new HeroesWeaponSettings();
				heroesSettings[i].heroName = heroes[i];
			}
		}
			
		var shots = GetComponentsInChildren<CinemaShot>();
		// Shots and animations are both sorted by Firetime and paired by index: the i-th animation
		// gets the i-th shot. Animations past the shot count get no handler.
		Array.Sort(shots, (shot1, shot2) => shot1.Firetime.CompareTo(shot2.Firetime));
		var anims = GetComponentsInChildren<PlayAnimationEvent>();
		Array.Sort(anims, (anim1, anim2) => anim1.Firetime.CompareTo(anim2.Firetime));

		for (var i = 0; i < anims.Length; i++)
		{
			if (shots.Length > i)
			{
				var shot = shots[i];
				anims[i].onStartPlay += () =>
				{
					var shotSetting = shot.GetComponent<CinemaShotSettings>();
					if (shotSetting != null)
						shotSetting.setCameraProperties();
				};
			}
		}
	}

	private void OnDestroy()
	{
		if (onDestroy != null)
			onDestroy(this);
	}

	private void Update()
	{
		// The flag makes this fire once. With Duration 5 and RunningTime 4.85, 0.15 <= 0.2 and it
		// fires. Without a subscriber the flag stays false, so a later subscriber can still be
		// called.
		if (!_isLastChecked && Duration - RunningTime <= FaderHideTime && onCheckLast != null)
		{
			_isLastChecked = true;
			onCheckLast();
		}
	}

	public string[] getHeroesList()
	{
		var heroes = new List<string>();
		var animationTrackTransform = transform.Find(AnimationTrackName);
		
		if (animationTrackTransform != null)
		{
			for (var i = 0; i < animationTrackTransform.childCount; i++)
			{
				var childName = animationTrackTransform.GetChild(i).name;

				var isReserveObj = false;
				Array.ForEach(reserveTrackObjectsName,
					reserveObjName =>
					{
						if (childName.ToLower().Contains(reserveObjName)) isReserveObj = true;
					});
				
				if(!isReserveObj)
					heroes.Add(childName);
			}
		}

		return heroes.ToArray();
	}

	public Transform getHeroObject(string heroName)
	{
		return SceneUtils.findChildRecursive(transform, heroName, false);
	}

	public bool isHeroSet(string heroName)
	{
		var obj = getHeroObject(heroName);
		// A hero counts as set only when its object exists and has at least one child.
		return obj != null ? obj.childCount > 0 : false;
	}

	public bool isShowWeapon(string heroName)
	{
		var showInfo = true;
		// Takes the first setting whose name matches. With no match, the weapon stays shown.
		var heroSetting = Array.Find(heroesSettings, setting => setting.heroName == heroName);
		if (heroSetting != null && !heroSetting.showWeapon)
			showInfo = false;
		return showInfo;
	}

	[Serializable]
	public class HeroesWeaponSettings
	{
		public string heroName;
		public bool showWeapon = true;
	}
}
