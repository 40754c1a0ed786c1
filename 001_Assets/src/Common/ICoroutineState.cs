/// <summary>
/// Запущенная сопрограмма: готова, когда закончилась; её можно отменить
/// </summary>
public interface ICoroutineState : ICoroutineInstruction, ICancelable
{
}
