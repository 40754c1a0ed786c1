// Stands in for the game's server: the clans and the other players of the world (world/clan.json)
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class World
	{
		/// <summary>Clans by id in the form of GOClanInfo (members by user id)</summary>
		public JsonObject clans { get { return section("clans"); } }

		/// <summary>The clan league as LeagueModel reads it (DivisionMessage: meta, divisions)</summary>
		public JsonObject league { get { return section("league"); } }

		/// <summary>Players by id in the form of GOUserInfo (the player himself among them)</summary>
		public JsonObject users { get { return section("users"); } }
	}
}
