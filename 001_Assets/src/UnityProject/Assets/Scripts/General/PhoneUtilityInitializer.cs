/*
 * Restarts the game through IGameController with the reason phone_message whenever reconnect is
 * called.
 */
using Core;
using Game;
using UnityEngine;

public class PhoneUtilityInitializer : MonoBehaviour
{
	public void reconnect(string msg)
	{
		IGameController gameController = TheGame.ioc.getClass<IGameController>();
		gameController.restartTheGame(false, "phone_message");
	}
}
