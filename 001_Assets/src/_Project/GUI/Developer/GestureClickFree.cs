/*
 * A click gesture that always loads "clickFree" settings.
 */
using Game.Battle;

public class GestureClickFree:GestureClick
{

	private void Start()
	{
		updateSettings("clickFree");

		setupZones();
	}

}
