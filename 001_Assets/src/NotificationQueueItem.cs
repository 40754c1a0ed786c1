/*
 * Drives one toast in the notification queue. show picks a sprite, localized text, a progress
 * counter and a completed mark from the data's type, and a click opens the window that matches
 * that type. On Start the toast places itself one slot below its older siblings, shifted left by
 * its own width, and moveUp slides it up one slot over half a second of real time. onShown is
 * raised through fireShown and onDestroyed on destruction, so the queue owner can advance its
 * queue and shift the remaining toasts.
 */
using System;
using System.Collections;
using Core;
using Game;
using Game.Store;
using GameGUI.Chat;
using GameGUI.Windows;
using GameGUI.Windows.Sites;
using GameGUI.Windows.Tournament;
using GameGUI.Windows.TreasureHunt;
using GameGUI.Windows.HeroTask;
using GameGUI.Windows.Quests;
using GameGUI.Windows.DailyReward;
using GameGUI.Windows.League;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameGUI.Windows.Clan;


namespace GameGUI.Notification
{
	public class NotificationQueueItem : MonoBehaviour, IPointerClickHandler
	{
		/// <summary>
		/// Gap between stacked toasts; one slot is the toast height plus this margin, used both
		/// when placing a new toast and when sliding up.
		/// </summary>
		private const float VerticalMargin = 20;
		/// <summary>
		/// Seconds a slide-up takes, measured in real time.
		/// </summary>
		private const float MoveUpDuration = 0.5f;

		private static readonly string LogTag = "NotificationQueueItem";
		
		[SerializeField]
		private Image _image;
		[SerializeField]
		private TextMeshProUGUI _description;
		[SerializeField]
		private Text _count;
		[SerializeField]
		private Image _completed;

		[SerializeField]
		private Sprite _questSprite;
		[SerializeField]
		private Sprite _pvpSpriteSprite;
		[SerializeField]
		private Sprite _buildingRewardSprite;
		[SerializeField]
		private Sprite _shopSubscriptionSprite;
		[SerializeField]
		private Sprite _treashureHuntScript;
		[SerializeField]
		private Sprite _buildingLostSprite;
		[SerializeField]
		private Sprite _dailyRewardSprite;
		[SerializeField]
		private Sprite _heroTaskSprite;
		[SerializeField]
		private Sprite _clanSprite;
		[SerializeField]
		private Sprite _clanEvent;
		[SerializeField]
		private Sprite _clanStore;
		[SerializeField]
		private Sprite _clanBoss;
		[SerializeField]
		private Sprite _clanStash;
		[SerializeField]
		private Sprite _techTree;
		[SerializeField]
		private Sprite _chat;
		
		public event Action onShown;
		public event Action onDestroyed;
		
		private RectTransform _rectTransform;
		/// <summary>
		/// Kept from show so that OnPointerClick can choose the window and, for private messages,
		/// the chat room.
		/// </summary>
		private NotificationQueueItemData.Type _type;
		private string _id;

		private void Awake()
		{
			_rectTransform = this.GetComponent<RectTransform>();
			_completed.color = GUIConstant.ColorAction;
		}
		
		private void Start()
		{
			// The parent's child count minus one is used as this toast's slot, and x is shifted
			// left by the toast's width. For example, with height 80 and three children, slot 2
			// gives y = -(80 + 20) * 2 = -200.
			var i = transform.parent.childCount - 1;
			_rectTransform.anchoredPosition = new Vector2(-_rectTransform.rect.width, -(_rectTransform.rect.height + VerticalMargin) * i);
		}

		private void OnDestroy()
		{
			// Raised on any destruction of the object, so the queue owner can slide the remaining
			// toasts up.
			onDestroyed();
		}
		
		public void show(NotificationQueueItemData data)
		{
			_type = data.type;
			_id = data.id;
			
			_image.sprite = typeToSprite(data.type);
			_image.SetNativeSize();
			
			GUIUtils.fillParent(_image.rectTransform);

			// The localization key comes from the type, so Quest and Achievement share one key;
			// the id is passed along to translate.
			var state = typeToState(data.type);
			GetComponent<GUILocalized>().translate(state, _description, data.id);
			updateStatus(data);
		}

		public void moveUp()
		{
			// Coroutines cannot start on an inactive object, so an inactive toast keeps its
			// position.
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(moveUpCoroutine());
			}
		}

		private IEnumerator moveUpCoroutine()
		{
			// Real time is used, so the slide runs at the same speed whatever Time.timeScale is.
			var startTime = Time.realtimeSinceStartup;
			var startPosition = _rectTransform.anchoredPosition.y;

			var verticalDiff = _rectTransform.rect.height + VerticalMargin;
			var endPosition = startPosition + verticalDiff;

			while (true)
			{
				var delta = Time.realtimeSinceStartup - startTime;
				// Linear interpolation clamped to the end slot. From -200 with height 80, a delta
				// of 0.25 gives -200 + 100 * 0.25 / 0.5 = -150, and any delta past 0.5 gives -100.
				var verticalPosition = Mathf.Min(endPosition, startPosition + verticalDiff * delta / MoveUpDuration);
				_rectTransform.anchoredPosition = new Vector2(_rectTransform.anchoredPosition.x, verticalPosition);
				yield return null;
				// The check comes after the yield and uses the delta measured before it. The last
				// frame written is therefore one whose delta already exceeded the duration, and
				// the Min clamp pins it to the end position.
				if (delta > MoveUpDuration)
				{
					break;
				}
			}
		}
        
        #region IPointerClickHandler implementation
		
		public void OnPointerClick(PointerEventData eventData)
		{
			// Each type opens its own window. TreashureHuntFinish and the clan invite, request
			// accepted, prepare and under-attack types do nothing. Types not listed here, such as
			// ClanJoinRequest and the faction event types, reach the default and are logged.
			switch (_type)
			{
			case NotificationQueueItemData.Type.TournamentFinished:
			case NotificationQueueItemData.Type.TournamentPlaceDown:
				IoCHelper.instantiate<TournamentPresenter>();
				break;
			case NotificationQueueItemData.Type.PvPBuildingReward:
			case NotificationQueueItemData.Type.PvPBuildingLost:
				IoCHelper.instantiate<SitesPresenter>();
				break;
			case NotificationQueueItemData.Type.ShopSubscription:
				StoreHelper.showStore(ProductCategory.premium);
				break;
			case NotificationQueueItemData.Type.TreashureHuntStart:
				var treasureHuntModel = TheGame.ioc.getClass<ITreasureHuntModel>();
				// Opens the hunt window only while the model reports events available; otherwise
				// the click is ignored.
				if (treasureHuntModel.isEventsAvalible())
				{
					IoCHelper.instantiate<TreasureHuntPresenter>();
				}
				break;
			case NotificationQueueItemData.Type.TreashureHuntFinish:
				break;
			case NotificationQueueItemData.Type.HeroTaskFinished:
				IoCHelper.instantiate<HeroTasksPresenter>();
				break;
			case NotificationQueueItemData.Type.Achievement:
				IoCHelper.instantiate<AchievementsPresenter>();
				break;
			case NotificationQueueItemData.Type.Quest:
				IoCHelper.instantiate<QuestsPresenter>();
				break;
			case NotificationQueueItemData.Type.DailyRewardBuy:
				IoCHelper.instantiate<DailyRewardPresenter>();
				break;
			case NotificationQueueItemData.Type.ClanEventFinished:
				var clanEventPresneter = IoCHelper.instantiate<ClanQuestPresenter>();
				// This presenter also needs init after it is created.
				clanEventPresneter.init();
				break;
			case NotificationQueueItemData.Type.ClanBossStarted:
			case NotificationQueueItemData.Type.ClanBossFinished:
				IoCHelper.instantiate<BossListPresenter>();
				break;
			case NotificationQueueItemData.Type.ClanStoreRefresh:
				IoCHelper.instantiate<ClanShopPresenter>();
				break;
			case NotificationQueueItemData.Type.ClanStashAvailable:
				IoCHelper.instantiate<ClanStashPresenter>();
				break;
			case NotificationQueueItemData.Type.TechTreeBuffUpdated:
				TechTreeScreen.openPlayerShip();
				break;
			case NotificationQueueItemData.Type.ClanAttackAvailable:
			case NotificationQueueItemData.Type.ClanAttackFinished:
				IoCHelper.instantiate<LeaguePresenter>();
				break;
			case NotificationQueueItemData.Type.ClanAttackStarted:
				TheGame.ioc.getClass<IGUIManager>().openScreen<ShipBattle>();
				break;
			case NotificationQueueItemData.Type.ClanInviteReceive:
			case NotificationQueueItemData.Type.ClanRequestAccepted:
			case NotificationQueueItemData.Type.ClanPrepareStarted:
			case NotificationQueueItemData.Type.ClanUnderAttack:
				break;
			case NotificationQueueItemData.Type.PrivateMessage:
				var chatPresenter = IoCHelper.instantiate<ChatPresenter>();
				// The stored id names the private room to open.
				chatPresenter.showPrivateRoom(_id);
				break;
			default:
				TheGame.ioc.getClass<ILog>().LogError(LogTag, string.Format( "unknown _type {0}", _type));
				break;
			}
		}

		#endregion

		private static string typeToState(NotificationQueueItemData.Type type)
		{
			// Most types use their enum name as the localization key.
			switch (type)
			{
			case NotificationQueueItemData.Type.TournamentFinished:
			case NotificationQueueItemData.Type.TournamentPlaceDown:
			case NotificationQueueItemData.Type.PvPBuildingReward:
			case NotificationQueueItemData.Type.PvPBuildingLost:
			case NotificationQueueItemData.Type.HeroTaskFinished:
			case NotificationQueueItemData.Type.ClanInviteReceive:
			case NotificationQueueItemData.Type.ClanRequestAccepted:
			case NotificationQueueItemData.Type.ClanJoinRequest:
			case NotificationQueueItemData.Type.ClanEventFinished:
			case NotificationQueueItemData.Type.ClanStoreRefresh:
			case NotificationQueueItemData.Type.ClanBossStarted:
			case NotificationQueueItemData.Type.ClanBossFinished:
			case NotificationQueueItemData.Type.ClanStashAvailable:
			case NotificationQueueItemData.Type.ClanAttackAvailable:
			case NotificationQueueItemData.Type.ClanPrepareStarted:
			case NotificationQueueItemData.Type.ClanAttackStarted:
			case NotificationQueueItemData.Type.ClanAttackFinished:
			case NotificationQueueItemData.Type.ClanUnderAttack:
			case NotificationQueueItemData.Type.TechTreeBuffUpdated:
			case NotificationQueueItemData.Type.PrivateMessage:
			case NotificationQueueItemData.Type.ShopSubscription:
			case NotificationQueueItemData.Type.TreashureHuntStart:
			case NotificationQueueItemData.Type.TreashureHuntFinish:
			case NotificationQueueItemData.Type.DailyRewardBuy:
				return type.ToString();
			case NotificationQueueItemData.Type.Quest:
			case NotificationQueueItemData.Type.Achievement:
				return "quest";
			// Types not listed, such as the faction event types, log an error and return null.
			default:
				TheGame.ioc.getClass<ILog>().LogError(LogTag, string.Format( "unknown _type {0}", type));
				return null;
			}
		}

		private Sprite typeToSprite(NotificationQueueItemData.Type type)
		{
			// Several types share a sprite: all clan social and attack types use _clanSprite,
			// Quest and Achievement use _questSprite, and both tournament types use
			// _pvpSpriteSprite. Unlisted types log an error and return null.
			switch (type)
			{
			case NotificationQueueItemData.Type.HeroTaskFinished:
				return _heroTaskSprite;
			case NotificationQueueItemData.Type.Quest:
			case NotificationQueueItemData.Type.Achievement:
				return _questSprite;
			case NotificationQueueItemData.Type.PvPBuildingReward:
				return _buildingRewardSprite;
			case NotificationQueueItemData.Type.ShopSubscription:
				return _shopSubscriptionSprite;
			case NotificationQueueItemData.Type.TreashureHuntStart:
			case NotificationQueueItemData.Type.TreashureHuntFinish:
				return _treashureHuntScript;
			case NotificationQueueItemData.Type.PvPBuildingLost:
				return _buildingLostSprite;
			case NotificationQueueItemData.Type.TournamentFinished:
			case NotificationQueueItemData.Type.TournamentPlaceDown:
				return _pvpSpriteSprite;
			case NotificationQueueItemData.Type.DailyRewardBuy:
				return _dailyRewardSprite;
			case NotificationQueueItemData.Type.ClanInviteReceive:
			case NotificationQueueItemData.Type.ClanRequestAccepted:
			case NotificationQueueItemData.Type.ClanJoinRequest:
			case NotificationQueueItemData.Type.ClanAttackAvailable:
			case NotificationQueueItemData.Type.ClanPrepareStarted:
			case NotificationQueueItemData.Type.ClanAttackStarted:
			case NotificationQueueItemData.Type.ClanAttackFinished:
			case NotificationQueueItemData.Type.ClanUnderAttack:
				return _clanSprite;
			case NotificationQueueItemData.Type.ClanEventFinished:
				return _clanEvent;
			case NotificationQueueItemData.Type.ClanStoreRefresh:
				return _clanStore;
			case NotificationQueueItemData.Type.ClanBossStarted:
			case NotificationQueueItemData.Type.ClanBossFinished:
				return _clanBoss;
			case NotificationQueueItemData.Type.ClanStashAvailable:
				return _clanStash;
			case NotificationQueueItemData.Type.TechTreeBuffUpdated:
				return _techTree;
			case NotificationQueueItemData.Type.PrivateMessage:
				return _chat;
			default:
				TheGame.ioc.getClass<ILog>().LogError(LogTag, string.Format( "unknown _type {0}", type));
				return null;
			}
		}

		private void updateStatus(NotificationQueueItemData data)
		{
			// The counter appears only for unfinished progress. doneCount 2 and count 5 shows
			// "(2/5)", while 5 of 5 or a missing count hides it. doneCount must be set whenever
			// count is, since its Value is read.
			if (data.count.HasValue && data.count.Value > data.doneCount.Value)
			{
				_count.text = string.Format("({0}/{1})", data.doneCount.Value, data.count.Value);
				_count.gameObject.SetActive(true);
			}
			else
			{
				_count.gameObject.SetActive(false);
			}

			// activeSelf reflects the state just set above. The completed mark therefore appears
			// only when no counter shows and the type is claimable, for example a quest at 5 of 5.
			_completed.gameObject.SetActive(!_count.gameObject.activeSelf && claimable(data.type));
		}
		
		private static bool claimable(NotificationQueueItemData.Type type)
		{
			// Unlisted types, such as the faction event types, log an error and count as not
			// claimable.
			switch (type)
			{
			case NotificationQueueItemData.Type.Quest:
			case NotificationQueueItemData.Type.Achievement:
			case NotificationQueueItemData.Type.PvPBuildingReward:
			case NotificationQueueItemData.Type.TournamentFinished:
			case NotificationQueueItemData.Type.HeroTaskFinished:
			case NotificationQueueItemData.Type.ClanEventFinished:
			case NotificationQueueItemData.Type.ClanBossFinished:
			case NotificationQueueItemData.Type.ShopSubscription:
				return true;
			case NotificationQueueItemData.Type.PvPBuildingLost:
			case NotificationQueueItemData.Type.TournamentPlaceDown:
			case NotificationQueueItemData.Type.DailyRewardBuy:
			case NotificationQueueItemData.Type.ClanInviteReceive:
			case NotificationQueueItemData.Type.ClanRequestAccepted:
			case NotificationQueueItemData.Type.ClanJoinRequest:
			case NotificationQueueItemData.Type.ClanStoreRefresh:
			case NotificationQueueItemData.Type.ClanBossStarted:
			case NotificationQueueItemData.Type.ClanStashAvailable:
			case NotificationQueueItemData.Type.ClanAttackAvailable:
			case NotificationQueueItemData.Type.ClanPrepareStarted:
			case NotificationQueueItemData.Type.ClanAttackStarted:
			case NotificationQueueItemData.Type.ClanAttackFinished:
			case NotificationQueueItemData.Type.ClanUnderAttack:
			case NotificationQueueItemData.Type.TechTreeBuffUpdated:
			case NotificationQueueItemData.Type.PrivateMessage:
			case NotificationQueueItemData.Type.TreashureHuntStart:
			case NotificationQueueItemData.Type.TreashureHuntFinish:
				return false;
			default:
				TheGame.ioc.getClass<ILog>().LogError(LogTag, string.Format( "unknown _type {0}", type));
				return false;
			}
		}

		private void fireShown()
		{
			// Lets the queue owner dequeue this item and show the next one.
			onShown();
		}

		private void fireDestroy()
		{
			// Destroying the object runs OnDestroy and so raises onDestroyed.
			Destroy(gameObject);
		}
	}
}
