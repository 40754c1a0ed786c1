/*
 * Window shown when a hero request finishes. It displays the total received against the goal and a
 * portrait of the requested hero, with buttons to open the donator list or to close.
 */
using Common;
using Data;
using Data.GameObjects;
using Data.GameObjects.Clan;
using GameGUI;
using GameGUI.Windows.Clan;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RequestHeroCompleteWindow : GameGUI.GUIDialog
{
    [SerializeField] HeroPortraitExtension _heroPortrairtExtension;
    [SerializeField] TextMeshProUGUI _labelComplete;
    [SerializeField] Button _showDonatorsBtn;
    [SerializeField] Button _continueBtn;
    
    public event Action onShowDonators;

    private string _labelCompleteFormat;
    
    public RequestHeroCompleteWindow() { }
    
    protected override void Awake()
    {
        base.Awake();
        _showDonatorsBtn.onClick.RemoveAllListeners();
        _showDonatorsBtn.onClick.AddListener(() => {
            if (onShowDonators != null)
            {
                onShowDonators();
            }
        });
        _continueBtn.onClick.AddListener(() => {
            close();
        });
    }

    public void show(RequestData requestData)
    {
        // Adds up every donation amount in requestData.info to get the received total.
        var count = 0;
        foreach (var item in requestData.info)
        {
            count += item.Value;
        }
        // The label's text is saved as the format template on first use. Later calls then format
        // from the template rather than from an already filled-in string.
        if (_labelCompleteFormat == null)
        {
            _labelCompleteFormat = _labelComplete.text;
        }
        _labelComplete.text = string.Format(_labelCompleteFormat, GUIUtils.formatNumber(count), GUIUtils.formatNumber(requestData.goal));
        
        show();
    }

    public void setRequestCard(PlayerHero hero)
    {
        _heroPortrairtExtension.Init(hero);
    }
}
