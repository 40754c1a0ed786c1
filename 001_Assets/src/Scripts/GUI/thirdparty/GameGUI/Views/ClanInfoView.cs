using GameGUI.Windows.Clan;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	/// <summary>
	/// Карточка клана: герб (аватар "фон;цвет фона;эмблема;цвет эмблемы"), имя, число участников, лента лиги.
	/// </summary>
	public class ClanInfoView : MonoBehaviour
	{
		private const string LeaguesFolder = "Leagues";

		[SerializeField] private RectTransform _rectTransform;
		[SerializeField] private ClanIconItem _avatar;
		[SerializeField] private Image _decorAvatar;
		[SerializeField] private Text _clanName;
		[SerializeField] private Text _membersCount;
		[SerializeField] private Image _league;

		private readonly LazyInjection<Platform.IResourceManager> _resourceManager = new LazyInjection<Platform.IResourceManager>();

		private string _clanId;

		public string clanId
		{
			get { return _clanId; }
		}

		public Image decorAvatar
		{
			get { return _decorAvatar; }
		}

		public float width
		{
			set { _rectTransform.sizeDelta = new Vector2(value, _rectTransform.sizeDelta.y); }
		}

		// герб клана (в бою скрыт, пока нет данных о кланах)
		public bool setLogoVisible
		{
			set { _avatar.gameObject.SetActive(value); }
		}

		// false - у игрока нет клана: имя клана не показывается (окно пишет своё "нет клана")
		public bool initEmptyClanName
		{
			set
			{
				_clanName.text = string.Empty;
				_clanName.gameObject.SetActive(value);
			}
		}

		/// <param name="membersCount">-1 - число участников задаётся отдельно (updateMembersCount)</param>
		/// <param name="withTag">имя тегом "[имя]" (ClanGOHelper.getTagClanName) или полностью</param>
		public void update(string clanId, string name, string avatar, int membersCount = -1, bool withTag = true)
		{
			_clanId = clanId;

			_clanName.gameObject.SetActive(true);
			_clanName.text = withTag ? ClanGOHelper.getTagClanName(name) : name;

			_avatar.updateAvatar(avatar);

			if (membersCount >= 0)
			{
				updateMembersCount(membersCount, -1);
			}
		}

		/// <param name="online">-1 - число участников в сети неизвестно</param>
		public void updateMembersCount(int count, int online)
		{
			_membersCount.text = online < 0 ? count.ToString() : string.Format("{0}/{1}", online, count);
		}

		public void setLeagueInfo(string league)
		{
			var info = string.IsNullOrEmpty(league) ? null : ClanGOHelper.getLeagueInfo(league);
			_league.gameObject.SetActive(info != null);
			if (info != null)
			{
				_league.sprite = _resourceManager.instance.getBundledSprite(LeaguesFolder, info.imgName);
			}
		}
	}
}
