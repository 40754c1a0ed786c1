namespace Interfaces.GameGUI
{
	// Раздел игры, в стиле которого оформлено окно
	public enum WindowSpecialized
	{
		none,
		Pve,
		HardMode,
		Pvp,
		Clan,
		Collection,
		Shop,
	}
}
