/*
 * Plain progress holders: Progress keeps current and max, ProgressTimed adds timeTillMax,
 * ProgressRelative adds previous; the file also registers MissionHelper as IMissionHelper.
 */
using System;
using Core;
using Platform;
using Data.GameObjects;
using Common;
using Server;


namespace Game.Mission
{
	public class ProgressTimed: Progress
	{
		public int timeTillMax;
	}

	public class ProgressRelative: Progress
	{
		public int previous;
	}

	public class Progress {
		public int current;
		public int max;
	}
}


namespace Game.Mission
{
	public class MissionHelperServiceInitializer : IServiceInitializer {
		public void registerServices(IIoC ioc) {
			ioc.register<IMissionHelper, MissionHelper>();
		}
	}
}
