using System.Collections.Generic;
using System.Linq;

namespace Common
{
	/// <summary>
	/// Что убрать и что добавить, чтобы из одного набора получить другой (пустые элементы не в счёт)
	/// </summary>
	public static class StateTransition
	{
		public class Actions<T>
		{
			public List<T> remove = new List<T>();
			public List<T> add = new List<T>();
		}

		public static Actions<string> transit(IEnumerable<string> oldState, IEnumerable<string> newState)
		{
			List<string> before = oldState.Where(item => !string.IsNullOrEmpty(item)).Distinct().ToList();
			List<string> after = newState.Where(item => !string.IsNullOrEmpty(item)).Distinct().ToList();
			return new Actions<string>
			{
				remove = before.Except(after).ToList(),
				add = after.Except(before).ToList()
			};
		}
	}
}
