/*
 * Timeline action that raises onShowBuffs when it starts and onHideBuffs when it ends or is
 * stopped, passing true for the Player side and false for Enemy.
 */
using UnityEngine;
using CinemaDirector;
using System;

[ExecuteInEditMode]
[CutsceneItem("Pirates", "Show Buffs", CutsceneItemGenre.GlobalItem)]
public class ShowBuffs : CinemaGlobalAction
{
	public static event Action<bool> onShowBuffs;
	public static event Action<bool> onHideBuffs;

	public Side side;

	public override void Trigger()
	{
		if(onShowBuffs != null)
		{
			onShowBuffs(side == Side.Player);
		}
	}
	
	public override void Stop () 
	{
		End();
	}
	
	public override void End()
	{
		if(onHideBuffs != null)
		{
			onHideBuffs(side == Side.Player);
		}
	}

	public enum Side
	{
		Player,
		Enemy
	}
}
