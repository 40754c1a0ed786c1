// Bundle parts of the stand-in: the client's part of the game's bundles is kept with the user's social data (get_bundle_part answers it)
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Commands
	{
		[Message("set_bundle_part")]
		private Reply setBundlePart(JsonObject data)
		{
			World.at(_world.social, "social.user").AsObject()["bundle_part"] = str(data, "part");
			return events(makeEvent("set_bundle_part", new JsonObject()));
		}
	}
}
