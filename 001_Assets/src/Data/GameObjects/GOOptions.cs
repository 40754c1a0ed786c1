/*
 * Service options: a reboot time and two untyped string-keyed maps, stat_data and client_extra.
 * ClientExtras is an enum with one member.
 */
using System.Collections.Generic;

namespace Data.GameObjects
{
	public class ServiceOptions
	{
		public long reboot_at;
		
		public Dictionary<string, object> stat_data;

		public enum ClientExtras
		{
			store_sort_descending,
		}
		public Dictionary<string, object> client_extra;
	}
}
