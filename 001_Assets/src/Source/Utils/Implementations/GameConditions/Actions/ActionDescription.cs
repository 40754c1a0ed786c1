namespace Game.Quest
{
	/// <summary>
	/// Описание действия квеста: название в редакторе графов и подсказка
	/// </summary>
	public class ActionDescription
	{
		public readonly string outputName;
		public readonly string tooltip;

		public ActionDescription(string outputName, string tooltip)
		{
			this.outputName = outputName;
			this.tooltip = tooltip;
		}
	}
}
