/*
 * Wraps one PvP ship with its group template and a state. getPvPShip walks every group in the
 * player's pvp_ships, checking its active ships first and then its completed ones, and returns the
 * first match by shipId. The template is looked up by the group key. A completed entry holds only
 * a region, so a ship is rebuilt from that region and the user id in the entry key.
 */
using System.Collections.Generic;
using Data.GameObjects;
using Game.Ship;

namespace Game
{
	/// <summary>
	/// PvP-корабль на карте: данные из состояния игрока (pvp_ships) и шаблон группы
	/// </summary>
	public class PvPShipWrapper
	{
		public enum State
		{
			Disabled,
			Active,
			Complete
		}

		public readonly PvPShip shipData;
		public readonly PvPShipsTemplate template;
		public State state;

		public PvPShipWrapper(PvPShip shipData, PvPShipsTemplate template)
		{
			this.shipData = shipData;
			this.template = template;
		}

		/// <summary>
		/// Корабль с идентификатором "pvp_ship_<регион>_<игрок>" из состояния игрока или null
		/// </summary>
		public static PvPShipWrapper getPvPShip(string shipId)
		{
			var playerState = TheGame.ioc.getClass<IPlayerState>();
			var library = TheGame.ioc.getClass<ISimpleLibrary<PvPShipsTemplate>>();
			if (playerState == null || playerState.state == null || playerState.state.pvp_ships == null)
			{
				return null;
			}

			foreach (KeyValuePair<string, PvPShipsGroup> group in playerState.state.pvp_ships)
			{
				// The template is null when the library is unavailable or has no entry for the
				// group key.
				PvPShipsTemplate template = library != null ? library.itemById(group.Key) : null;
				if (group.Value.active != null)
				{
					foreach (var ship in group.Value.active)
					{
						if (ship.Value.shipId == shipId)
						{
							return new PvPShipWrapper(ship.Value, template) { state = State.Active };
						}
					}
				}
				if (group.Value.completed != null)
				{
					foreach (var ship in group.Value.completed)
					{
						var completed = new PvPShip { region_id = ship.Value.region_id };
						// A non-numeric key leaves user_id at 0, so the rebuilt id may not match.
						int.TryParse(ship.Key, out completed.user_id);
						if (completed.shipId == shipId)
						{
							return new PvPShipWrapper(completed, template) { state = State.Complete };
						}
					}
				}
			}
			return null;
		}
	}
}
