/*
 * Shows one clan search result with a join or request button whose state follows the clan's
 * joinState. SetData reads the player's rating and power, fills the base row and resets it to the
 * unlocked default. It then locks or hides the join controls and shows a full or rejected label
 * where needed. The button handler is replaced on every SetData: while unlocked, a click raises
 * onJoinClick with the clan id and locks the button as already requested; while locked, it opens a
 * tooltip keyed by the lock reason.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using GameGUI;
using Data.GameObjects.Clan;
using Data.GameObjects;

public class ClanSearchElement : ClanElement {

    [SerializeField] GameObject joinElements;
    [SerializeField] Button joinButton;
    [SerializeField] Text clanReject;
    [SerializeField] Image joinSprite;
    [SerializeField] Text buttonText;

    /// <summary>
    /// Copied from the player profile at the start of every SetData.
    /// </summary>
    public int playerRating;
    public float playerPower;


    LazyInjection<Game.IPlayerState> _playerState = new LazyInjection<Game.IPlayerState>();
    GameGUI.Other.LockableContainer locker;
    /// <summary>
    /// True while joining is blocked; the click handler then shows _joinFailedReason as a tooltip
    /// instead of raising onJoinClick.
    /// </summary>
    bool _lockedJoin = false;
    string _joinFailedReason;

    public event Action<string> onJoinClick;
    public event Action<string> onItemClick;
    public event System.Action onNeedRefresh;

    public override void SetData(GOClanMeta data)
    {
        playerRating = _playerState.instance.profile.rating;
        playerPower = _playerState.instance.profile.general.heroes.power;

        base.SetData(data);
        // Runs before checkJoinVisible, so a lock or a hidden joinElements left over from earlier
        // data is cleared before the new state is applied.
        setDefaultState();        
        checkJoinVisible(data);
        // Removing earlier listeners leaves one handler per button, bound to the current data,
        // even when SetData runs many times on the same row.
        joinButton.onClick.RemoveAllListeners();
        joinButton.onClick.AddListener(() =>
        {
            if (!_lockedJoin)
            {
                if (onJoinClick != null)
                { 
                    onJoinClick(data.clanInfo.id);
                    // Locking right after the event blocks repeated requests for this clan until
                    // the next SetData.
                    lockJoin(lockReason.clan_request_sended);
                }            
            }
            else
            {        
                // Tooltip arguments put min_power first when joinState is powerfailed and
                // min_rating first otherwise.
                Tooltip.Settings settingsTooltip = new Tooltip.Settings(joinButton.gameObject, _joinFailedReason, null, data.joinState == JoinReason.powerfailed ? new object[] { data.clanInfo.min_power, data.clanInfo.min_rating } : new object[] { data.clanInfo.min_rating, data.clanInfo.min_power });

                Tooltip tooltip = TheGame.ioc.getClass<IGUILoader>(false).loadPanel<Tooltip>(transform);
                tooltip.show(settingsTooltip);
            }            
        });      
        

        // Public clans get the join label; all other types get the request label.
        string key = data.clanInfo.type == ClanType.tpublic ? "join" : "request";
        guiLocalized.translate(key, buttonText);
    }

    void checkJoinVisible(GOClanMeta data)
    {
        // A joinState not matched in trylockJoin, such as onclan or reject, keeps the unlocked
        // default.
        trylockJoin(data.joinState);
        
        if (data.joinState == JoinReason.onclan)
            joinElements.SetActive(false);

        // checkClanReject below sets the button's visibility again, so its result is the one that
        // stays.
        joinButton.gameObject.SetActive(data.joinState != JoinReason.onclan);

        checkClanReject(data);        
    }

    void trylockJoin(JoinReason reason)
    {
        switch (reason)
        {
            case JoinReason.ratingpowerfailed:
                lockJoin(lockReason.clan_requirements);
                break;
            case JoinReason.clanInWar:
                lockJoin(lockReason.clan_in_war);
                break;
            case JoinReason.powerfailed:
                lockJoin(lockReason.clan_requirements_power);                
                break;
            case JoinReason.ratingfailed:
                lockJoin(lockReason.clan_requirements_rating);              
                break;
            case JoinReason.cooldown:
                lockJoin(lockReason.clan_request_sended);                
                break;
            case JoinReason.canjoin:
                _lockedJoin = false;
                break;
            default:
                break;
        }
    }

    void setDefaultState()
    {
        joinElements.SetActive(true);
        joinSprite.sprite = GUIConstant.ButtonAction;
        _joinFailedReason = string.Empty;
        _lockedJoin = false;
        clanReject.color = Color.white;
    }

    void lockJoin(lockReason reason)
    {        
        joinSprite.sprite = GUIConstant.ButtonLocked;
        // The enum member name becomes the reason text, for example clan_in_war.
        _joinFailedReason = reason.ToString();
        _lockedJoin = true;
    }

    void checkClanReject(GOClanMeta data)
    {
        bool isReject = false;  
      
        if (data.joinState != JoinReason.onclan && clanReject != null)
        {
            // A full clan shows clan_full; if joinState is also reject, the reject text and colour
            // overwrite it.
            if (data.clanInfo.size >= data.memberMaxSize)
            {
                isReject = true;
                clanReject.color = GUIConstant.DifficultyColors[1];
                guiLocalized.translate("clan_full", clanReject);
            }
            if (data.joinState == JoinReason.reject)
            {
                isReject = true;
                clanReject.color = GUIConstant.ColorWarningAdditional;
                guiLocalized.translate("reject", clanReject);
            }
        }
        // When either label is shown, the join button is hidden in its place.
        clanReject.gameObject.SetActive(isReject);
        joinButton.gameObject.SetActive(!isReject);
    }

    /// <summary>
    /// Member names are passed as the tooltip text through lockJoin.
    /// </summary>
    public enum lockReason
    {
        clan_request_sended = 0,
        clan_requirements = 1,
        clan_requirements_power = 2,
        clan_requirements_rating = 3,
        clan_in_war = 4
    }
}
