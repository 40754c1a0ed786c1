/*
 * Watches the "service_options" part of player state for a scheduled reboot time. The constructor
 * subscribes and also processes the options already present. Whenever a future reboot time is
 * found, the model makes sure a RebootHintWaiter exists and raises onRebootTimeUpdated. Dispose
 * removes the subscription.
 */
using System;
using System.Collections.Generic;
using Common;
using Core;
using Data.GameObjects;
using Server;

namespace Game
{
	public class RebootHintModelServiceInitializer : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<IRebootHintModel, RebootHintModel>();
		}
	}
	public class RebootHintModel : ServerModel, IRebootHintModel, IServerModel, IDisposable
	{
		public event Action onRebootTimeUpdated;

		public RebootHintModel(ILog log, IServer server, IPlayerState _playerState, IServerTime _serverTime) : base(log, server, true)
		{
			this._playerState = _playerState;
			this._serverTime = _serverTime;
			stateChangeTrack("service_options", serviceOptionsChanged);
			serviceOptionsChanged(null, _playerState.stateRaw.firstByPath<Dictionary<string, object>>("service_options"));
		}

		public override void Dispose()
		{
			stateChangeTrackCancel("service_options", serviceOptionsChanged);
			base.Dispose();
		}

		private void serviceOptionsChanged(string command, Dictionary<string, object> message)
		{
			// Nothing happens without a reboot_at entry or when that time is now or past; the
			// seconds come from the parsed player state, not from message.
			if (message.firstByPath("reboot_at") == null || secondsTillReboot <= 0) return;
			// A waiter is created once and recreated only after it has been disposed.
			if (_waiter == null || _waiter.disposed)
			{
				_waiter = IoCUtility.instantiateWithDependencies<RebootHintWaiter>(TheGame.ioc);
				_waiter.init(this);
			}
			this.onRebootTimeUpdated();
		}

		/// <summary>
		/// Returns -1 when there are no service options, otherwise reboot_at minus server now; for
		/// example, 1000 and 940 give 60.
		/// </summary>
		private long getSecondsTillReboot()
		{
			ServiceOptions serviceOptions = _playerState.state.service_options;
			if (serviceOptions == null)
			{
				return -1L;
			}
			return serviceOptions.reboot_at - _serverTime.nowTimestamp;
		}

		private readonly IPlayerState _playerState;

		private readonly IServerTime _serverTime;

		private RebootHintWaiter _waiter;

		public long secondsTillReboot
		{
			get
			{
				return getSecondsTillReboot();
			}
		}

		public int timesShown { get; set; }
	}
}
