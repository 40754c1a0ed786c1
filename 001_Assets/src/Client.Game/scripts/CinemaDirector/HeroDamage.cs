using System;
using CinemaDirector;

/// <summary>
/// Момент попадания в катсцене: подписчики показывают урон героев
/// </summary>
[CutsceneItem("Pirates", "Hero Damage", CutsceneItemGenre.GlobalItem)]
public class HeroDamage : CinemaGlobalEvent
{
	public static event Action onHeroDamaged;

	public override void Trigger()
	{
		if (onHeroDamaged != null)
		{
			onHeroDamaged();
		}
	}
}
