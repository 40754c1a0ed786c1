namespace Game.TechTree
{
	/// <summary>
	/// Состояние улучшения корабля. Окно улучшения (ShipUpgradeWindow) называет те же состояния иначе,
	/// поэтому у состояний по два имени
	/// </summary>
	public enum UpgradeStatus
	{
		/// <summary>Улучшено до конца</summary>
		Full,
		/// <summary>Можно улучшить</summary>
		Available,
		Upgrade = Available,
		/// <summary>Улучшается сейчас</summary>
		InWork,
		Progress = InWork,
		/// <summary>Сейчас улучшается другое</summary>
		NotAvaible,
		AnotherUpgrade = NotAvaible,
		/// <summary>Не выполнены требования</summary>
		Locked,
		RequementsFail = Locked,
		/// <summary>Закрыто: следующее улучшение</summary>
		Next,
		Lock = Next
	}
}
