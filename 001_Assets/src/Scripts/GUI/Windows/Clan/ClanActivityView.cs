/*
 * Fills the activity tab of the clan window. setExtraClanData puts the clan avatar, region flag,
 * rating and creation date into the header area. showChart shows the chart area and unFocus hides
 * it again. The clan log button raises onShowClanLog, and logActive shows or hides that button's
 * parent.
 */
using System;
using Data;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Data.GameObjects.Clan;
using GameGUI.Windows.Profile;
using TMPro;

namespace GameGUI.Windows.Clan
{
    public class ClanActivityView : MonoBehaviour
    {
        private const string FlagLocPath = "dialog/clan_profile/country/";

        [SerializeField] private TextMeshProUGUI _rating;
        [SerializeField] private TextMeshProUGUI _createDate;
        [SerializeField] private Image _flag;
        [SerializeField] private TextMeshProUGUI _flagDesc;
        [SerializeField] private GameObject _diagram;
        [SerializeField] private ProfileChart _chart;
        [SerializeField] private Image _chartLogoBack;
        [SerializeField] private ClanIconItem _chartLogo;
        [SerializeField] private Button _clanLogBtn;

        public event Action onShowClanLog;

        /// <summary>
        /// This toggles the button's parent object, not the button itself, so anything else under
        /// that parent is hidden along with it.
        /// </summary>
        public bool logActive
        {
            set { _clanLogBtn.transform.parent.gameObject.SetActive(value); }
        }

        private LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
        private LazyInjection<IClanHelper> _clanHelper = new LazyInjection<IClanHelper>();

        //*************
        //* Overrides *
        //*************

        public void Awake()
        {
            _clanLogBtn.onClick.AddListener(() =>
            {
                if (onShowClanLog != null)
                    onShowClanLog();
            });
        }
        private string _clanId;
        private string _playerId;
        private string _ratingFormat;
        private string _createDateFormat;

        //*************
        //* Functions *
        //*************

        public void setExtraClanData(GOInnerClanInfo clanData)
        {
            _chartLogo.updateAvatar(clanData.avatar);
            // The back tint is read from the logo after updateAvatar has run, so these two lines
            // must stay in this order.
            _chartLogoBack.color = _chartLogo.backColor;

            // do flag
            _flag.sprite = _clanHelper.instance.getFlagSprite(clanData.region);
            _flagDesc.text = _localization.instance.localizedOrKey(FlagLocPath + clanData.region);

            // On the first call the label texts are cached as format templates, because the next
            // lines overwrite them. Later calls format from the cached template, so a template
            // such as "Rating {0}" stays usable after the label already shows a score.
            if (_ratingFormat == null) _ratingFormat = _rating.text;
            if (_createDateFormat == null) _createDateFormat = _createDate.text;
            _rating.text = string.Format(_ratingFormat, GUIUtils.formatNumber(clanData.score, false));
            // created_at must be a string that DateTime.Parse accepts. It is shown in dd.MM.yyyy
            // form.
            _createDate.text = string.Format(_createDateFormat, DateTime.Parse(clanData.created_at).ToString("dd.MM.yyyy"));
        }

        public void showChart(List<Chart> parts)
        {
            _diagram.SetActive(true);
            _chart.gameObject.SetActive(true);

            _chart.show(parts);
            _chart.animateAppear();
        }

        public void unFocus()
        {
            _diagram.SetActive(false);
            _chart.gameObject.SetActive(false);
        }
    }

}
