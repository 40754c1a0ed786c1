/*
 * Stores one object per GlobalBufferType; setting a type again replaces its value.
 */
using System.Collections.Generic;

namespace Core
{
	/// <summary>
	/// Общие для всей игры значения по типу
	/// </summary>
	public class GlobalBuffer : IGlobalBuffer
	{
		private readonly Dictionary<GlobalBufferType, object> _data = new Dictionary<GlobalBufferType, object>();

		public void setDataOfType(GlobalBufferType type, object value)
		{
			_data[type] = value;
		}

		public T getDataOfType<T>(GlobalBufferType type) where T : class
		{
			object value;
			// A missing type and a stored value of another type both give null.
			return _data.TryGetValue(type, out value) ? value as T : null;
		}

		public void removeFromBuffer(GlobalBufferType type)
		{
			_data.Remove(type);
		}
	}
}
