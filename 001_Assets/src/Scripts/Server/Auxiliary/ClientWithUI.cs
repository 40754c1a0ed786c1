/*
 * Wraps server sends in an input block for the UI. The first begin blocks input and starts a
 * timer. If the block is still active after InvisiblePhaseTimeout milliseconds, it becomes
 * visible, and from then on it also shows the connection quality that the server reports. Only one
 * block exists at a time. A public beginUIBlock marks it complex, after which finishing
 * sendWithUIBlock requests no longer end it and only the public endUIBlock does.
 */
using System;
using System.Collections.Generic;
using GameGUI;

namespace Server.Auxiliary
{
	public class ClientWithUI : IClientWithUI
	{
        private const int InvisiblePhaseTimeout = 1000;
        private const int GoodConnectionTimeout = 3000;

        public IServer connection
        {
            get
            {
                return _connection;
            }
        }

		/// <summary>
		/// True while an input block is active.
		/// </summary>
		public bool pendingOperation
		{
			get
			{
				return _uiTasks != null;
			}
		}

		public bool goodConnection { get; private set; }

		public ClientWithUI(IServer connection, IScheduler scheduler, IGameEffects gameEffects)
		{
			_connection = connection;
			_scheduler = scheduler;
			_gameEffects = gameEffects;
			goodConnection = true;

            _connection.connectionStateCallback += onConnectionStateChangedHandler;
        }

		public void Dispose()
		{
		    _connection.connectionStateCallback -= onConnectionStateChangedHandler;
		}
		
		public void beginUIBlock()
		{
			this.beginUIBlock(true);
		}
		
		public void endUIBlock()
		{
			this.endUIBlock(true);
		}

	    public void sendWithUIBlock(Data.Server.SMBase message, Action<string, Dictionary<string, object>> onDone,
	        Action<string> onError, bool filterResponse = false)
	    {
	        // Non-complex block: the response lifts it unless a public beginUIBlock has made it
	        // complex.
	        beginUIBlock(false);
            _connection.sendMessage(message, (command, userMessage) =>
            {
                endUIBlock(false);
                if (onDone != null)
                {
                    onDone(command, userMessage);
                }
            }, (errorMessage) =>
            {
                endUIBlock(false);
                if (onError != null)
                {
                    onError(errorMessage);
                }
            }, filterResponse);
	    }

	    public void sendWithUIBlock(Data.Server.SMBase message, Action<ServerAnswer> onDone, bool filterResponse = false)
	    {
	        beginUIBlock(false);
            // This overload lifts the block in its single answer callback and has no separate
            // error path.
            _connection.sendMessage(message, (x) =>
            {
                endUIBlock(false);
                if (onDone != null)
                {
                    onDone(x);
                }
            }, filterResponse, true);
        }

	    private void beginUIBlock(bool complexOperation)
		{
			// The complex flag is OR-ed in even when a block already exists, so a public begin
			// during a pending send takes over that block.
			_complexOperation |= complexOperation;
			if (_uiTasks != null)
			{
				return;
			}
			
			_gameEffects.blockInput(true);
			_uiTasks = new UITasks(_scheduler, updateActivityIcon);
		}
		
		private void endUIBlock(bool complexOperation)
		{
			if (_uiTasks == null)
			{
				return;
			}

			// Example: after a public begin, a send that completes calls endUIBlock(false), which
			// returns here. Input stays blocked until the public endUIBlock is called.
			if (_complexOperation && !complexOperation)
			{
				return;
			}
			
			_uiTasks.Dispose();
			_uiTasks = null;
			_gameEffects.unblockInput();
			// Clears any bad-connection indicator that was shown during the faded phase.
			_gameEffects.badConnection(false);
			_complexOperation = false;
		}

        private void onConnectionStateChangedHandler(bool isGoodConnection, string sender)
        {
            goodConnection = isGoodConnection;
            updateActivityIcon();
        }

        private void updateActivityIcon()
        {
            if (_uiTasks == null)
            {
                return;
            }
			
            // Connection changes affect the UI only after the block has faded in; before that the
            // block stays invisible.
            if (_uiTasks.phase == UITasks.Phase.Faded)
            {
                _gameEffects.blockInput(false, goodConnection);
                _gameEffects.badConnection(!goodConnection);
            }
        }

        private readonly IServer _connection;
        private readonly IScheduler _scheduler;
        private readonly IGameEffects _gameEffects;

        private bool _complexOperation;
        private UITasks _uiTasks;

		private class UITasks : IDisposable
		{
			public enum Phase
			{
				JustBlocked,
				Faded,
			}
	
			public Phase phase { get; private set; }
	
			public UITasks(IScheduler scheduler, Action onSlow)
			{
				phase = Phase.JustBlocked;
				_scheduler = scheduler;
				// After InvisiblePhaseTimeout ms the phase becomes Faded and onSlow updates the
				// indicator. Dispose removes the task, so a fast response never reaches that
				// state.
				_invisiblePhase = _scheduler.schedule(InvisiblePhaseTimeout, (_) =>
				{
					phase = Phase.Faded;
					onSlow();
				});
			}
	
			public void Dispose()
			{
				_scheduler.remove(_invisiblePhase);
			}

			private readonly IScheduler _scheduler;
			private readonly ISchedulerTask _invisiblePhase;
		}
	}
}
