/*
 * Cutscene global event that, when triggered, passes its hero position and weapon name to
 * onChangeWeapon subscribers, and does nothing when no one is subscribed.
 */
using System;
using CinemaDirector;

/// <summary>
/// Смена оружия героя на позиции катсцены
/// </summary>
[CutsceneItem("Pirates", "Hero Change Weapon", CutsceneItemGenre.GlobalItem)]
public class HeroChangeWeapon : CinemaGlobalEvent
{
	public static event Action<string, string> onChangeWeapon;

	public string heroPosition;
	public string weaponName;

	public override void Trigger()
	{
		if (onChangeWeapon != null)
		{
			onChangeWeapon(heroPosition, weaponName);
		}
	}
}
