/*
 * Cutscene event that passes itself, with textKey and revertSide, to the static onShow handler;
 * nothing happens when no handler is set.
 */
using UnityEngine;
using CinemaDirector;
using System;

[ExecuteInEditMode]
[CutsceneItem("Pirates", "Show Ability Name", CutsceneItemGenre.ActorItem)]
public class ShowAbilityName : CinemaActorEvent
{
	public string textKey;
	public bool revertSide;

	private Vector2 playerPosition;
	private Vector2 enemyPosition;

	public static Action<ShowAbilityName> onShow;

	private BattleLabel playerLabel;
	private BattleLabel enemyLabel;

	public override void Trigger(GameObject Actor)
	{
		if(onShow != null)
		{
			onShow(this);
		}
	}
}
