/*
 * When started, checks the tutorial_finished global flag; if it is set, reports "Open Region 0"
 * through Flogs and opens GlobalMapScreenAfterTutorial.
 */
using UnityEngine;

public class Region0TempFix : MonoBehaviour
{
	private LazyInjection<Game.IGameModel> _gameModel = new LazyInjection<Game.IGameModel>();
	private LazyInjection<GameGUI.IGUIManager> _guiManager = new LazyInjection<GameGUI.IGUIManager>();

	private void Start()
	{
		if (_gameModel.instance.getGlobalFlag(Game.Quest.GlobalFlags.tutorial_finished))
		{
			Flogs.SendErrorToFlog("Open Region 0");
			_guiManager.instance.openScreen("GlobalMapScreenAfterTutorial");
		}
	}
}
