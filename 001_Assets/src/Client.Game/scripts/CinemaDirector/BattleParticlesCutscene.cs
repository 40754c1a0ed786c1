/*
 * Drives a hero's weapon trails during a cutscene, in play mode only. Trigger starts the trail
 * found under the hero's r_weapon bone, the l_weapon bone or both. From then on, LateUpdate
 * advances the trails every frame, using small fixed sub-steps on frames where the cutscene called
 * UpdateTime, and Stop clears them.
 */
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;
using Platform;

[CutsceneItem("Particles", "Trail", CutsceneItemGenre.ActorItem)]
public class Trail : CinemaGlobalAction
{
	private const string rWeapon = "r_weapon";
	private const string lWeapon = "l_weapon";
	
	public string heroName;
	public bool isRightTrail;
	public bool isLeftTrail;

	public float trailTime = 0.3f;
	private float _animationIncrement = 0.003f;

	private float _t = 0;
	private float _tempT = 0;

	private bool _isTriggered;
	private bool _isUpdate;

	private List<WeaponTrail> _trails;

	/// <summary>
	/// Built once on first access and cached, even when empty because heroName is unset, no side is
	/// chosen or no parent BattleCutscene exists; entries are null when a weapon has no
	/// WeaponTrail, and the loops skip them.
	/// </summary>
	private List<WeaponTrail> trails
	{
		get
		{
			if(_trails == null)
			{
				_trails = new List<WeaponTrail>();

				if(string.IsNullOrEmpty(heroName) || !isRightTrail && !isLeftTrail)
				{
					return _trails;
				}
				BattleCutscene battle = gameObject.GetComponentInParent<BattleCutscene>();
				if(battle == null || battle.transform == null)
				{
					return _trails;
				}

				Transform heroGO = SceneUtils.findChildRecursive(battle.transform, heroName);
				if(isRightTrail)
				{
					_trails.Add(SceneUtils.findChildRecursive(heroGO, rWeapon).GetComponentInChildren<WeaponTrail>());
				}
				if(isLeftTrail)
				{
					_trails.Add(SceneUtils.findChildRecursive(heroGO, lWeapon).GetComponentInChildren<WeaponTrail>());
				}
			}
			return _trails;
		}
	}
	
	public override void Trigger()
	{
		if(!Application.isPlaying)
		{
			return;
		}
		_isTriggered = true;

		for(int i = 0; i < trails.Count; i++)
		{
			if(trails[i] == null)
			{
				continue;
			}
			trails[i].StartTrail(trailTime, 0);
		}
	}
	
	public override void UpdateTime(float time, float deltaTime)
	{
		_isUpdate=true;
	}

	private void LateUpdate()
	{
		if(!_isTriggered)
		{
			return;
		}
		// Caps the frame step at 0.066 s so that one long frame cannot demand an unbounded number
		// of sub-steps.
		_t = Mathf.Clamp(Time.deltaTime, 0f, 66f/1000f); 	// 66f/1000f - value when player have 15 FPS
		RunAnimations(_isUpdate);
		_isUpdate=false;
	}
	
	public override void Stop()
	{
		base.Stop();
		if(!_isTriggered)
		{
			return;
		}

		for(int i = 0; i < trails.Count; i++)
		{
			if(trails[i] == null)
			{
				continue;
			}
			trails[i].ClearTrail();
		}
	}
	
	public override void End()
	{
	}

	void RunAnimations(bool isIterate)
	{
		for(int i = 0; i < trails.Count; i++)
		{
			if(trails[i] == null)
			{
				continue;
			}
			if(_t > 0)
			{
	            // Sub-steps of 0.003 s cover the frame and the overshoot carries over: with _t at
	            // 0.016 and _tempT at 0, the loop runs 6 times up to 0.018, and the line after it
	            // leaves 0.002 for the next frame.
	            while (isIterate && _tempT < _t)
	            {
	                _tempT += _animationIncrement;
	                if (trails[i].time > 0)
	                {
						trails[i].Itterate(Time.time - _t + _tempT);
					}
					else
					{
						trails[i].ClearTrail();
					}
				}

	            _tempT -= _t;
	            if (trails[i].time > 0)
	            {
					trails[i].UpdateTrail(Time.time, _t);
				}
			}
		}
	}
}
