/*
 * Hero portrait card that is toggled selected by click, marked as success and darkened while
 * selected. The owner wires callbacks with SetEnvironment: click toggles go to onPrepareCardClick,
 * each Init calls onInitCard so the owner can set the selection, and double clicks go to
 * onDoubleClick.
 */
using System;
using Data.GameObjects;
using UnityEngine;

public class PrepareCard : HeroPortraitExtension
{
    /// <summary>
    /// Serialized switch: when false, clicks never toggle the card.
    /// </summary>
    [SerializeField] private bool selectedCard = true;
    private bool isSelected;
    private Func<bool> _isClickable;
    
    /// <summary>
    /// A null isClickable leaves clicks always allowed; a null doubleClick keeps any handler
    /// already set.
    /// </summary>
    public void SetEnvironment(Action<HeroPortraitExtension, bool> onSelectCard, Action<PrepareCard> initCard, 
        Action<PrepareCard> doubleClick = null, Func<bool> isClickable = null)
    {
        onPrepareCardClick = onSelectCard;
        onInitCard = initCard;
        if(doubleClick != null) onDoubleClick = doubleClick;
        _isClickable = isClickable;
    }

    public override void Init(PlayerHero hero)
    {
        base.Init(hero);
        if (onInitCard != null) onInitCard(this);
        // Removed before added so repeated Init calls keep a single double-click handler.
        heroPortraitBtn.onClickDouble -= ItemDoubleClick;
        heroPortraitBtn.onClickDouble += ItemDoubleClick;
    }

    public void selectCard()
    {
        isSelected = true;
        GameGUI.GUIUtils.toggleSuccess(gameObject, isSelected);
        heroPortrait.setDarkened(true);
    }
    
    public void unselectCard()
    {
        isSelected = false;
        GameGUI.GUIUtils.toggleSuccess(gameObject, isSelected);
        heroPortrait.setDarkened(false);
    }
    
    public Action<HeroPortraitExtension, bool> onPrepareCardClick;
    public Action<PrepareCard> onInitCard;
    public Action<PrepareCard> onDoubleClick;

    /// <summary>
    /// Skipped when isClickable returns false; otherwise flips the selection and reports the new
    /// state.
    /// </summary>
    protected override void ItemClick()
    {
        if(_isClickable != null && !_isClickable()) return;

        if (selectedCard)
        {
            isSelected = !isSelected;
            GameGUI.GUIUtils.toggleSuccess(gameObject, isSelected);
            heroPortrait.setDarkened(isSelected);
            onPrepareCardClick(this, isSelected);
        }
    }

    private void ItemDoubleClick()
    {
        if(onDoubleClick != null) onDoubleClick(this);
    }
}
