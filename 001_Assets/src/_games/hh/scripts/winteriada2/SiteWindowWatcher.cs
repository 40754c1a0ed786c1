/*
 * Waits for a PvP building window to be open and then asks that window's presenter to show the
 * sites window when it closes. The constructor calls runWhenPossible at once; if that returns
 * false, it listens for "dialog_showed" and retries once on the first such event, disposing itself
 * if the retry also returns false. onMomentCame disposes the watcher before calling the first open
 * window's presenter.
 */
namespace GameGUI.Windows.Sites
{
	public class SiteWindowWatcher : Game.GameModeWatcherInstance
	{
		private readonly IGUIManager _guiManager;
		private readonly global::Core.IEventDispatcher _eventDispatcher;

		public SiteWindowWatcher(global::Core.IEventDispatcher eventDispatcher
			, IGUIManager guiManager
			, Game.IGameModeWatcher _gameModeWatcher) : base(_gameModeWatcher)
		{
			this._guiManager = guiManager;
			this._eventDispatcher = eventDispatcher;

			if (!runWhenPossible())
			{
				_eventDispatcher.addEventListener("dialog_showed", onDialogShowed);
			}
		}

		public override int order
		{
			get
			{
				return 12;
			}
		}
		
		private void onDialogShowed(object a)
		{
			_eventDispatcher.removeEventListener("dialog_showed", onDialogShowed);
			if (!runWhenPossible())
			{
				Dispose();
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			_eventDispatcher.removeEventListener("dialog_showed", onDialogShowed);
		}

		protected override bool momentCame()
		{
			return _guiManager.getAllWindows<PVPBuilding.PVPBuildingWindow>().Count > 0;
		}

		protected override bool needUpdates()
		{
			return true;
		}

		protected override void onMomentCame()
		{
			Dispose();
			_guiManager.getAllWindows<PVPBuilding.PVPBuildingWindow>()[0].presenter.setShowSitesWindowOnClose();
		}
	}
}
