namespace GameGUI
{
	// Панели главного интерфейса на глобальном канвасе
	public partial class GUICanvasGlobalContainer
	{
		public StatsPanel statsPanel;
	}
}
