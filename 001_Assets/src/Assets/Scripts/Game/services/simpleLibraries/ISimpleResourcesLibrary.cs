namespace Game
{
	/// <summary>
	/// Библиотека шаблонов, которая читается из Resources (поставляется с клиентом)
	/// </summary>
	public interface ISimpleResourcesLibrary<T> : ISimpleLibrary<T>
		where T : class
	{
	}
}
