/*
 * Builds and manages a single-selection list of clan flags. updateFlagList clones the template
 * flag once per id, gives each clone its sprite from the clan helper, subscribes it to selectFlag,
 * and then hides the template. selectFlag highlights the new flag, unhighlights the old one and
 * raises onFlagSelected.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Core;
using Common;
using Controls;
using UnityEngine;
using UnityEngine.UI;

public class ClanFlagList : MonoBehaviour
{
    private const string FlagAnimatorSelected = "selected";
    
    [SerializeField] private FlagItem flag;
    private FlagItem _currentSelectedFlag;
    private LazyInjection<IClanHelper> _clanHelper = new LazyInjection<IClanHelper>();
    public event Action<string> onFlagSelected;
    Dictionary<string,FlagItem> _flags = new Dictionary<string, FlagItem>();

    public ClanFlagList()
    {
    }

    public string selectedFlag
    {
        // Empty string until a flag has been selected.
        get { return _currentSelectedFlag == null ? string.Empty : _currentSelectedFlag.flagId; }
    }
    
    void OnEnable()
    {
        
    }

    public void updateFlagList(List<string> flagList)
    {
        for (int i = 0; i < flagList.Count; i++)
        {
            FlagItem item = GameGUI.GUIUtils.dupe(flag).GetComponent<FlagItem>();
            item.setFlagData(flagList[i], _clanHelper.instance.getFlagSprite(flagList[i]));
            item.onSelectFlag += selectFlag;
            item.gameObject.SetActive(true);
            // Dictionary.Add throws on a repeated id, so the ids must be unique, both within one
            // call and across calls.
            _flags.Add(flagList[i], item);
        }
        flag.gameObject.SetActive(false);
    }


    public void selectFlag(string flagId)
    {
        if (!_flags.ContainsKey(flagId))
        {
            // An unknown id falls back to the dictionary's first entry; with no flags at all,
            // First throws.
            flagId = _flags.First().Key;
        }
        var newSelectedFlag = _flags[flagId];
        
        // Reselecting the current flag does nothing and raises no event.
        if (newSelectedFlag == _currentSelectedFlag)
        {
            return;
        }
               
        newSelectedFlag.activateItem(true);
        
        if (_currentSelectedFlag != null)
        {
            _currentSelectedFlag.activateItem(false);
        }
               
        _currentSelectedFlag = newSelectedFlag;
        
        if (onFlagSelected != null)
        {
            onFlagSelected(flagId);
        }
    }
}
