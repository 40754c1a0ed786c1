namespace Platform.App
{
	/// <summary>
	/// Проверка условия, которое должно выполняться: нарушение пишется в лог движка
	/// </summary>
	public static class Assert
	{
		public static void that(bool condition)
		{
			UnityEngine.Debug.Assert(condition);
		}
	}
}
