using Data.GameObjects.Tournament;
using Game.Auxiliary;

namespace GameGUI.Windows.Tournament
{
	/// <summary>
	/// Участник турнира для списка мест
	/// </summary>
	public class UserWrapper
	{
		/// <summary>Изменение места игрока с прошлого показа (для себя)</summary>
		public readonly int? placeChange;
		public readonly string userId;
		public readonly bool isSelf;
		/// <summary>Можно напасть: участник на месте выше игрока</summary>
		public readonly bool isAttackable;
		public readonly GOTournamentUser user;
		/// <summary>Награда за текущее место</summary>
		public readonly RecompenseHelper reward;

		public UserWrapper(int? placeChange, string userId, bool isSelf, bool isAttackable, GOTournamentUser user, RecompenseHelper reward)
		{
			this.placeChange = placeChange;
			this.userId = userId;
			this.isSelf = isSelf;
			this.isAttackable = isAttackable;
			this.user = user;
			this.reward = reward;
		}

		public int place
		{
			get { return user.place; }
		}
	}
}
