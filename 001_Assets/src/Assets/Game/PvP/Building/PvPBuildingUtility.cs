/*
 * Assembles a building view for an id from its library template, the player's state entry, the id
 * of the template whose inheritor is this id, and whether the player is the owner.
 */
using Data.GameObjects;

namespace Game.PvP.Building
{
	public static class PvPBuildingUtility
	{
		/// <summary>
		/// Здание по id: шаблон из библиотеки, состояние игрока (state.pvp_buildings.by_id), предшественник и владелец
		/// </summary>
		public static PvPBuildingWrapper getPvPBuilding(IPlayerState playerState, ISimpleLibrary<PvPBuildingTemplate> library, string buildingId)
		{
			var template = library.itemById(buildingId);
			// An id with no template returns null, even when player state has an entry for it.
			if (template == null)
				return null;

			PvPBuildingState building = null;
			var buildings = playerState.state.pvp_buildings;
			// With no state entry, building stays null and userIsOwner is false.
			if (buildings != null && buildings.by_id != null)
				buildings.by_id.TryGetValue(buildingId, out building);

			string inheritedBuildingId;
			library.find(buildingTemplate => buildingTemplate.inheritor == buildingId, out inheritedBuildingId);

			var userIsOwner = building != null && building.userIsOwner(playerState);

			return new PvPBuildingWrapper(buildingId, template, building, inheritedBuildingId, userIsOwner);
		}

		// владеет ли игрок зданием
		public static bool userIsOwner(this PvPBuildingState building, IPlayerState playerState)
		{
			var data = building.building_data;
			// The owner is compared with playerId; missing data or a missing owner means the
			// player does not own it.
			return data != null && data.owner != null && data.owner.id == playerState.playerId;
		}
	}
}
