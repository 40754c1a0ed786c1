/*
 * Polled wait that becomes ready once the Google Play services object has both an authenticated
 * value and server data, or once its deadline passes. It records whether the deadline ended the
 * wait.
 */
using UnityEngine;

namespace Platform.SocialStuff
{
	public class GameServicesWaitWithTimeout : IWaitWithTimeout, ICoroutineInstruction
	{
		private readonly float _endTime;
		private readonly SocialStuff.GooglePlayGameServices _playServices;

		public GameServicesWaitWithTimeout(int timeOut, SocialStuff.GooglePlayGameServices playServices)
		{
			_endTime = Time.time + timeOut;
			_playServices = playServices;
		}

		public bool timeout { get; set; }

		public bool success { get { return !timeout; } }

		public bool ready
		{
			get
			{
				// The loop body always returns, so it acts as an if. Example: with Time.time 10
				// and timeOut 5, the end is 15. Data still missing at 14 gives false; at 15.5 the
				// wait is ready and timeout is set.
				while (_endTime >= Time.time && (!_playServices.authenticated.HasValue || _playServices.serverAuthenticationData == null))
				{
					return false;
				}

				if (Time.time > _endTime)
				{
					timeout = true;
				}

				return true;
			}
		}
	}
}
