/*
 * Plain data row for one clan event participant, filled and ranked by ClanQuestPresenter.
 */
using Data.GameObjects.Clan;

namespace GameGUI.Windows
{
	public class EventMemberInfo
	{
		public string      userId;
		public bool        isClanMember;
		public GOClanMember member;

		public int    position;
		public int    points;
		public int    reward;
		public string pointsLoc;
	}
}
