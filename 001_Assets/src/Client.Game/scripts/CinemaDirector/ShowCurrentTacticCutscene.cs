/*
 * Timeline event that raises the static onShowCurrentTactic event once when triggered, if anything
 * is subscribed.
 */
using UnityEngine;
using System;
using CinemaDirector;

[ExecuteInEditMode]
[CutsceneItem("Pirates", "Show Current Tactic", CutsceneItemGenre.GlobalItem)]
public class ShowCurrentTactic : CinemaGlobalEvent
{
	public static event Action onShowCurrentTactic;
	
	public override void Trigger()
	{
		if(onShowCurrentTactic != null)
		{
			onShowCurrentTactic();
		}
	}
}
