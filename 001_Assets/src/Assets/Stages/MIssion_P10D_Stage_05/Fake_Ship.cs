/*
 * On start, spawns a ship of the set type at this object with its sails lowered, unless the named
 * mission is already finished. It counts as finished if the active mission is finished or the
 * player's finished missions contain it.
 */
using UnityEngine;

public class Fake_Ship : SceneObject {

	public string missionName;
	public string shipType;
	
	private readonly LazyInjection<Game.IPlayerState> _playerState = new LazyInjection<Game.IPlayerState>();
	private readonly LazyInjection<Game.Mission.IMissionHelper> _missionHelper = new LazyInjection<Game.Mission.IMissionHelper> ();
	
    void Start () {
        Game.Mission.MissionWrapper mission = _missionHelper.instance.getActiveMission(missionName);

		if ((mission != null && mission.finished) ||  _playerState.instance.state.missions.finished.ContainsKey(missionName))
		{
			return;
		}

		var shipFactory = TheGame.ioc.getClass<IShipFactory>();
		var ship = shipFactory.createShip(gameObject, shipType);

        var sails = ship.GetComponent<ShipSailsController>();
		sails.IsSailsRaised = false;
	}
}
