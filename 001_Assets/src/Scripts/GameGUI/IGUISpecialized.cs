namespace Interfaces.GameGUI
{
	// Окно или подокно, оформление которого (фон, иконки) зависит от раздела игры
	public interface IGUISpecialized
	{
		/// <summary>
		/// Set-only: the window is told its section and styles itself; nothing reads the value
		/// back.
		/// </summary>
		WindowSpecialized windowSpecialized { set; }
	}
}
