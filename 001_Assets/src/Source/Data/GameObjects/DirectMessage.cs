/*
 * A message with a title, body, status string, creation time and rewards as untyped nested lists.
 * OpenStatus is a constant to compare status against.
 */
using System.Collections.Generic;
using Game.Auxiliary;

namespace Data.GameObjects
{
	public class DirectMessage
	{
		public const string OpenStatus = "open";

		public string title;

		public string message;

		public string status;

		public List<List<object>> rewards;

		public long created_at;
	}
}
