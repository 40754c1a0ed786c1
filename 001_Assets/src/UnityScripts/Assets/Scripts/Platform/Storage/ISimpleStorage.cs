using System.Collections.Generic;

namespace Platform.Storage
{
	/// <summary>
	/// JSON-файлы хранилища как словари или объекты
	/// </summary>
	public interface ISimpleStorage
	{
		Dictionary<string, object> readJson(string fileName);
		T readObject<T>(string fileName) where T : class, new();
	}
}
