using System;

namespace Platform.App
{
	/// <summary>
	/// Выход из приложения, его сворачивание и возврат в него
	/// </summary>
	public interface IApplicationBehaviour
	{
		event Action onQuit;
		event Action onSuspend;
		event Action onResume;
	}
}
