/*
 * Shows the defender team. On Start it reuses an open DefendersWindow or loads one, wires the
 * close and prepare handlers, subscribes to model changes and draws the team at once; OnDestroy
 * removes those handlers. On each change, team heroes are placed on stand points in order and
 * unused points are hidden.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Data.GameObjects;
using GameGUI.Other;
using Platform;
using Core;
using UnityEngine;

namespace GameGUI.Screens
{
	public class DefendersScreen : GUIScreen
	{
		const string LogTag = "DefendersScreen";

		readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
		readonly LazyInjection<IPlatformStuff> _platform = new LazyInjection<IPlatformStuff>();
		readonly LazyInjection<IDefendersScreenModel> _model = new LazyInjection<IDefendersScreenModel>();

		[SerializeField] GUICharacterStandPoint[] _standPoints;

	    [SerializeField] AdditionalSceneScounds _addSceneSounds;


		DefendersWindow _defendersWindow;

	    List<HeroController> loadedHeroes = new List<HeroController>();

	    public override UIMode uiMode { get { return UIMode.Top_Currency; } }

	    protected override void Start()
        {
	        base.Start();

	        // An existing DefendersWindow is reused so that a second one is not loaded.
	        var weWindows = guiManager.instance.getAllWindows<DefendersWindow>();
			if (weWindows.Count > 0)
				_defendersWindow = weWindows[0];

			if (_defendersWindow == null)
			{
				_defendersWindow = guiManager.instance.loadWindow<DefendersWindow>();
	            _defendersWindow.show();
			}

			_defendersWindow.onCloseButton += guiManager.instance.openPreviousScreen;
			_defendersWindow.onPrepare += showPrepareDefendersWindow;
			_model.instance.onDefendersChanged += onDefendersChanged;

			onDefendersChanged(true);

	        _addSceneSounds.onSoundGroup();
	    }

		protected override void OnDestroy()
		{
			_model.instance.onDefendersChanged -= onDefendersChanged;
			// The window is set only in Start, so it may still be null here.
			if (_defendersWindow != null)
			{
				_defendersWindow.onCloseButton -= guiManager.instance.openPreviousScreen;
				_defendersWindow.onPrepare -= showPrepareDefendersWindow;
			}
			
			
			base.OnDestroy();
		}

		void onDefendersChanged(bool teamUpdated)
		{
			var defenders = _model.instance.defenders;
			// A null team is treated as empty, which hides every stand point.
			var members = defenders.team ?? new List<PlayerHero>();

			_log.instance.LogFormat(LogTag, "updating defenders list to: {0}",
				members.enumerableToString(hero => hero.id));

			_defendersWindow.updateContent(defenders, teamUpdated);


			// Members beyond the number of stand points are logged and are not placed.
			if (_standPoints.Length < members.Count)
				_log.instance.LogError(LogTag, "not enough stand points!");

			//set user portraits on stage
			for (var i = 0; i < _standPoints.Length; ++i)
			{
				var standPoint = _standPoints[i];
				if (members.Count > i)
				{
					standPoint.togglePreview(true);
					standPoint.replaceHero(members[i].goHero, HeroController.HeroType.Idle);

				    if (standPoint.hero != null)
				    {
				        loadedHeroes.Add(standPoint.hero);
				        _addSceneSounds.loadHeroIdleGroup(standPoint.hero);
				    }
				}
				else
				{
					standPoint.togglePreview(false);
				}
			}

			// Runs after the hero models on the stand points are replaced, so assets that are no
			// longer referenced can be unloaded.
			_platform.instance.unloadUnusedAssets();
		}

		void showPrepareDefendersWindow()
		{
			var presenter = IoCHelper.instantiate<PrepareDefendersPresenter>();
			presenter.init();
		}
	}
}
