/*
 * setReady registers device model and OS version as global string fields, passed as lambdas that
 * read SystemInfo when they are invoked.
 */
using UnityEngine;

namespace Game.Stat
{
	public class ExtendStat : IExtendStat
	{
		private readonly IStatDataAggregator _aggregator;

		public ExtendStat(IStatDataAggregator aggregator)
		{
			_aggregator = aggregator;
		}

		public void setReady()
		{
			_aggregator.registerFieldValue(StatFieldsName.FieldGroups.global, StatFieldsName.device, EventFieldType.s, () => SystemInfo.deviceModel);
			_aggregator.registerFieldValue(StatFieldsName.FieldGroups.global, StatFieldsName.os_version, EventFieldType.s, () => SystemInfo.operatingSystem);
		}
	}
}
