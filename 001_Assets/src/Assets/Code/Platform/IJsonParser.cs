/// <summary>
/// Разбор JSON (тот же, что IJsonToDictionary)
/// </summary>
public interface IJsonParser : IJsonToDictionary
{
}
