/*
 * Holds detailed game profiles keyed by string.
 */
using System.Collections.Generic;
using Data.GameObjects;
using Data.Server.Game;

namespace GameGUI.Windows.Profile
{
	public class Profiles
	{
		public Dictionary<string, ProfileDetailed> game_profile = new Dictionary<string, ProfileDetailed>();
	}
}
