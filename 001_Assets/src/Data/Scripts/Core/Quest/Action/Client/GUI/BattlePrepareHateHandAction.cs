/*
 * Places a tutorial hand widget on the portrait of a player hero whose faction ability targets a
 * faction present in the last enemy party. After a short realtime delay the action starts and
 * tries to load the hand. The first successful load creates the widget and ends the action.
 * Afterwards the hand keeps following the portrait: when the portrait view closes, a coroutine
 * retries every frame until a matching portrait is found again. A "hand_remove" event carrying
 * this hand's id, or any shutdown, destroys the hand, cancels the retry and detaches the action's
 * listeners.
 */
using GameGUI;
using Core;
using UnityEngine;
using System.Collections;
using Data.GameObjects;
using Data;
using GameGUI.Windows;
using System.Collections.Generic;
using Facebook.Unity;
using static Game.SceneObjects;
using Game;
using Platform;
using Firebase.Analytics;

namespace Game.Quest
{
	[ActionData("prepare_hate_hand", "UI/Battle Prepare Hate Hand")]
	public class BattlePrepareHateHandActionData : BaseActionData
	{
		/// <summary>
		/// Used as the name of the created hand GameObject, and compared with the payload of
		/// "hand_remove" events to decide whether this action shuts down.
		/// </summary>
		[ActionField("Id:")]
		public string handId;

        [ActionField("Animation Type:", 1)]
        public TutorialHand.HandAnimation animationType = TutorialHand.HandAnimation.LongClick;

        [ActionField("Hand Offset:", 2)]
        public Position2D handOffset = new Position2D();

		/// <summary>
		/// False because this action ends itself, calling actionEnd once the hand has first been
		/// created.
		/// </summary>
		public override bool isActionAutoEnd => false;

		public override QuestActionType actionType => QuestActionType.client;
	}

	[Action("prepare_hate_hand")]
	public class BattlePrepareHateHandAction : BaseAction<BattlePrepareHateHandActionData>
	{
		private IGlobalBuffer _globalBuffer;
		private IPlayerState _playerState;
		private IGUILoader _guiLoader;
		private IEventDispatcher _eventDispatcher;
		private IHomeThreadHelper _homeThreadHelper;

		/// <summary>
		/// Null until the first portrait is found; after that the same widget is reparented and
		/// shown again instead of being loaded anew.
		/// </summary>
		private TutorialHand _hand = null;
		/// <summary>
		/// Set at the start of shutdownActions so a pending loadHand call returns without touching
		/// a destroyed hand.
		/// </summary>
		private bool _shutdowned = false;
		/// <summary>
		/// Handle of the retry coroutine started by hero_onClosed, kept so a later close or a
		/// shutdown can cancel it.
		/// </summary>
		private ICoroutineState _loadCoroutine;

		public BattlePrepareHateHandAction(ILog log, IGlobalBuffer globalBuffer, IPlayerState playerState, IGUILoader guiLoader, 
			IEventDispatcher eventDispatcher, IHomeThreadHelper homeThreadHelper)
			: base(log)
		{
			_globalBuffer = globalBuffer;

			_playerState = playerState;

			_guiLoader = guiLoader;

			_eventDispatcher = eventDispatcher;

			_homeThreadHelper = homeThreadHelper;
		}

		public override void Execute(object actionData)
		{
			base.Execute(actionData);

			// Registered here and removed in shutdownActions, so an outside "hand_remove" event
			// can stop this action by its id.
			_eventDispatcher.addEventListener("hand_remove", onTutorialHandRemove);
		}

        protected override void actionStart()
        {
			// base.actionStart is deferred into the coroutine behind a 0.01-second realtime wait,
			// and the hand lookup runs right after it.
			_homeThreadHelper.executeCoroutine(showHand());
        }

		private IEnumerator showHand()
		{
			yield return new WaitForSecondsRealtime(0.01f);
			base.actionStart();
			loadHand();
		}

        private bool loadHand()
        {
            if(_shutdowned)
            {
				return false;
            }

			Transform enemyTransform = getPortrait();

			if (enemyTransform != null)
			{
				// First successful load: create, configure and name the widget, then end the
				// action.
				if (_hand == null)
				{
					_hand = _guiLoader.loadWidget<TutorialHand>(enemyTransform);
					_hand.show(data.animationType, TutorialHand.AnchorsPosition.Center, data.handOffset.toVector());
					_hand.gameObject.name = data.handId;
					actionEnd();
				}
				else
				{
					// Later loads move the existing hand under the newly found portrait and show
					// it again.
					_hand.transform.parent = enemyTransform;
					_hand.show();
				}

				GUIView viewEnemy = enemyTransform.GetComponent<GUIView>();

				if (viewEnemy != null)
				{
					// Unsubscribing first keeps exactly one handler on the view even when the same
					// portrait is found again.
					viewEnemy.onClosed -= hero_onClosed;
					viewEnemy.onClosed += hero_onClosed;
				}

				return true;
			}
			else if (_hand != null)
			{
				// No portrait is available, so the hand is hidden rather than destroyed, and a
				// later load can reuse it.
				_hand.hide();
			}

			return false;
        }

		/// <summary>
		/// Runs when the portrait view holding the hand closes. Any running retry is replaced by a
		/// new one, so only one coroutine polls at a time.
		/// </summary>
		private void hero_onClosed(IGUIView portraitView)
		{
            if(portraitView != null)
            {
				portraitView.onClosed -= hero_onClosed;
			}

			if(_loadCoroutine != null)
			{
				_loadCoroutine.cancel();
			}

			_loadCoroutine = _homeThreadHelper.executeCoroutine(tryLoadHand());
		}

		/// <summary>
		/// Calls loadHand once per frame until it finds a portrait; it stops only on success or
		/// when cancelled.
		/// </summary>
		private IEnumerator tryLoadHand()
		{
			while(true)
			{
				yield return null;

                if(loadHand())
                {
					break;
                }
			}	
		}

        private Transform getPortrait()
		{
			// The search runs only when the last enemy party is non-empty and its first entry is
			// not a GOHeroUnknown.
			GOHero[] lastBattleEnemiesArray = _globalBuffer.getDataOfType<GOHero[]>(GlobalBufferType.LastEnemyParty);

			if (lastBattleEnemiesArray != null
			    && lastBattleEnemiesArray.Length > 0
			    && lastBattleEnemiesArray[0].GetType() != typeof(GOHeroUnknown))
			{
				// Snapshot of the player's heroes. index collects the positions of heroes whose
				// Faction ability targets a faction present among the enemies. Example: heroes [A,
				// B], A's ability targets faction X, one enemy has faction X and B matches no
				// enemy, so index becomes [0].
				PlayerHero[] playerHeroes = new PlayerHero[_playerState.state.heroes.by_id.Count];

				List<int> index = new List<int>();

				_playerState.state.heroes.by_id.Values.CopyTo(playerHeroes, 0);

				for (int i = 0; i < playerHeroes.Length; i++)
				{
					GOHeroAbility hateAbility = playerHeroes[i].goHero.HeroAbilities.Find((GOHeroAbility ability) => {

						return ability.AbilityType == AbilityType.Faction;
					});

					GOHero[] goHeroes = System.Array.FindAll(lastBattleEnemiesArray, (GOHero enemy) => {

						return enemy.Faction == hateAbility.target_faction;
					});

					if (goHeroes.Length > 0)
					{
						index.Add(i);
					}
				}

				for (int i = 0; i < index.Count; i++)
				{
					// Candidates are tried in index order. The first hero whose portrait exists
					// under the global GUI canvas wins, matched by name prefix.
					string heroPortraitPrefix = "HeroPortrait_" + playerHeroes[index[i]].id;

					Transform transform = SceneUtils.findChild(SceneObjectInstance<GUICanvasGlobalContainer>.instance.transform, null, false, false, (Transform item) => {
						return item.name.StartsWith(heroPortraitPrefix);
					});

					if(transform != null)
					{
						return transform;
					}
				}
			}

			return null;
		}

        private void onTutorialHandRemove(object handName)
		{
            // The payload is cast to string; any other id or payload type leaves this action
            // running.
            if(data.handId == handName as string)
			{
				hardShutdown();
			}
		}

        protected override void shutdownActions(bool isHardShutdown = false)
        {
	        // Set before anything else so the coroutines that call loadHand stop doing work during
	        // teardown.
	        _shutdowned = true;

	        base.shutdownActions(isHardShutdown);

	        if (_hand != null)
	        {
		        // The hand's parent is the portrait it was last placed on. The handler is detached
		        // from that view's onClosed before the hand is destroyed.
		        if (_hand.transform.parent != null)
		        {
			        GUIView guiView = _hand.transform.parent.GetComponent<GUIView>();

			        if (guiView != null)
			        {
				        guiView.onClosed -= hero_onClosed;
			        }
		        }
		        
		        Object.Destroy(_hand.gameObject);
	        }

	        if (_loadCoroutine != null)
	        {
		        _loadCoroutine.cancel();
	        }

	        _eventDispatcher.removeEventListener("hand_remove", onTutorialHandRemove);
        }

    }
}
