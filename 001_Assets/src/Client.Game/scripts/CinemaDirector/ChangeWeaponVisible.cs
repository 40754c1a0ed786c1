using System;
using CinemaDirector;

/// <summary>
/// Показ или скрытие оружия в правой и левой руке героя на позиции катсцены
/// </summary>
[CutsceneItem("Pirates", "Change Weapon Visible", CutsceneItemGenre.GlobalItem)]
public class ChangeWeaponVisible : CinemaGlobalEvent
{
	public static event Action<string, bool, bool> onChangeWeaponVisible;

	public string heroPosition;
	public bool showRight;
	public bool showLeft;

	public override void Trigger()
	{
		if (onChangeWeaponVisible != null)
		{
			onChangeWeaponVisible(heroPosition, showRight, showLeft);
		}
	}
}
