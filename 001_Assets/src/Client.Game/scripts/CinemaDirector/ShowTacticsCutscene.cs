/*
 * Timeline action that raises onShowTactics when it starts and onHideTactics when it ends; Stop
 * goes through End, so stopping also hides the tactics.
 */
using UnityEngine;
using System;
using CinemaDirector;

[ExecuteInEditMode]
[CutsceneItem("Pirates", "Show Tactics", CutsceneItemGenre.GlobalItem)]
public class ShowTactics : CinemaGlobalAction
{
	public static event Action onShowTactics;
	public static event Action onHideTactics;
	
	private bool _isEnded;
	
	public override void Trigger()
	{
		if(onShowTactics != null)
		{
			onShowTactics();
		}
	}
	
	public override void Stop () 
	{
		End();
	}
	
	public override void End()
	{
		_isEnded = true;
		if(onHideTactics != null)
		{
			onHideTactics();
		}
	}
}
