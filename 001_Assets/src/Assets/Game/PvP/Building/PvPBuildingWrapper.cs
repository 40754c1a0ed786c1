using Data.GameObjects;

namespace Game.PvP.Building
{
	/// <summary>
	/// PvP-здание для игрока: шаблон, состояние из state.pvp_buildings (null - здание игроку не известно),
	/// здание-предшественник (его место это здание занимает) и кто владелец
	/// </summary>
	public class PvPBuildingWrapper
	{
		public readonly string id;
		public readonly PvPBuildingTemplate template;
		public readonly PvPBuildingState building;
		/// <summary>Здание, которое это заменяет (у его шаблона inheritor == id); пусто - нет такого</summary>
		public readonly string inheritedBuildingId;
		/// <summary>Здание захвачено игроком</summary>
		public readonly bool userIsOwner;

		public PvPBuildingWrapper(string id, PvPBuildingTemplate template, PvPBuildingState building, string inheritedBuildingId, bool userIsOwner)
		{
			this.id = id;
			this.template = template;
			this.building = building;
			this.inheritedBuildingId = inheritedBuildingId;
			this.userIsOwner = userIsOwner;
		}

		/// <summary>Есть накопленный доход, который можно забрать</summary>
		public bool hasReward
		{
			get { return building != null && building.pending_rewards != null && building.pending_rewards.Count > 0; }
		}

		/// <summary>На здание можно напасть (или перелететь к нему): оно открыто и не занято боем</summary>
		public bool available
		{
			get { return building != null && building.building_data != null && !building.building_data.closed && !building.building_data.locked; }
		}

		/// <summary>Сколько секунд текущего периода дохода уже прошло</summary>
		public int timeSpent
		{
			get
			{
				if (building == null || building.building_data == null)
					return 0;
				var timeLeft = userIsOwner ? building.building_data.timeTillRewardOwnerActual : building.building_data.time_left_until_reward;
				return template.rewards_duration - timeLeft;
			}
		}
	}
}
