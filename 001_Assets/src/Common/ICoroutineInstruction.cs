/// <summary>
/// Инструкция, которую сопрограмма HomeThread ждёт, пока она не готова
/// </summary>
public interface ICoroutineInstruction
{
	bool ready { get; }
}
