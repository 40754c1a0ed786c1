using System;

namespace Common
{
	/// <summary>
	/// Поле не пишется в json при сохранении объекта (вычисляемые на клиенте данные)
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	public class JsonIgnoreAttribute : Attribute
	{
	}
}
