/*
 * Registers LeagueModel as ILeagueModel and defines serializable records for clan and league ids
 * and for a seen-stash flag with a season id.
 */
using System;
using Core;
using Data.GameObjects;
using Data.Server;
using Server;

namespace GameGUI.Windows.Clan
{
	public class LeagueReg : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<ILeagueModel, LeagueModel>();
		}
	}

	[Serializable]
	public class RemoteLeagueStorage
	{
		public string clanId;
		public string leagueId;
	}
	
	[Serializable]
	public class LocalLeagueStorage
	{
		public bool seenStash;
		public int  seasonId;
	}
}
