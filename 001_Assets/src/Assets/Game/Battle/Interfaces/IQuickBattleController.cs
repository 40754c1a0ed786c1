/*
 * Lists quick battle kinds, of which QuickPvp is the only member.
 */
namespace Game.Battle{
	public enum QuickBattleType {
		QuickPvp
	}
}
