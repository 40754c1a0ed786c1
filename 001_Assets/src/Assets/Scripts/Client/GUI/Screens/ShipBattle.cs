/*
 * Clan-war battle screen whose state button forwards clicks to onClick and whose state text is set
 * through localization. When the app resumes, it reopens itself after blocking input for one
 * second, unless the clan-war end window is showing or a reopen is already pending. Start releases
 * the ClanWar input block that reopenCoroutine sets, so the fresh screen instance ends the block.
 */
using Platform;
using GameGUI.Windows;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Platform.App;

namespace GameGUI
{
	public class ShipBattle : GUIScreen
    {
		public Action onClick;
		public TextMeshProUGUI stateText;
		public GUILocalized stateLocalized;
		public Button stateButton;
		private bool _isReopen = false;

		public override UIMode uiMode
		{
			get
			{
				return UIMode.SoundButtons | UIMode.MusicButtons | UIMode.ExitButton | UIMode.DebugButton
					| UIMode.ClanButton;
			}
		}

		public override bool isProfileButtonAvalible { get { return true; } }

		protected override void Start()
		{
			base.Start();
			stateButton.onClick.AddListener(() =>
			{
				if (onClick != null)
				{
					onClick();
				}
			});

			IApplicationBehaviour apbeh = TheGame.ioc.getClass<IApplicationBehaviour>();
			// Removing before adding keeps this instance from subscribing twice if Start runs
			// again.
			apbeh.onResume -= reopenScreen;
			apbeh.onResume += reopenScreen;

			// Releases the ClanWar block set by reopenCoroutine before the previous instance
			// reopened this screen.
			TheGame.ioc.getClass<IGameEffects>().unblockInput(BlockSender.ClanWar);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			TheGame.ioc.getClass<IApplicationBehaviour>().onResume -= reopenScreen;
		}


		public void changeCurrentState(string text)
		{
            stateLocalized.translate(text, stateText);
		}



		[ContextMenu("ReopenScreen")]
		public void reopenScreen()
		{
			if (TheGame.ioc.getClass<IGUIManager>().currentWindow is ClanWarEndWindow)
			{
				return;
			}

			// _isReopen is never reset here, so each instance reopens at most once.
			if (_isReopen)
			{
				return;
			}

			_isReopen = true;
			StartCoroutine(reopenCoroutine());
		}

		private IEnumerator reopenCoroutine()
		{
			TheGame.ioc.getClass<IGameEffects>().blockInput(false, true, BlockSender.ClanWar);
			// Realtime waiting ignores Time.timeScale, so the delay holds even if the game is
			// paused.
			yield return new WaitForSecondsRealtime(1);
			TheGame.ioc.getClass<IGUIManager>().openScreen<ShipBattle>();
		}

	}
}
