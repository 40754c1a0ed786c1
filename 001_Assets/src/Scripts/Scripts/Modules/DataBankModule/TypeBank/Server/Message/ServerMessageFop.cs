/*
 * Mirrors the names and values of Data.GameObjects.Clan.ClanType as a separate type.
 */
using Data.Battle;


namespace Data.Server.Clan
{
	public enum ClanType
	{
		tpublic = 0,
		tprivate = 1
	}
}
