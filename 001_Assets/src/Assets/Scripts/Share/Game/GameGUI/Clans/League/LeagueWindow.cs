/*
 * Drives the clan league screen: a ribbon of league icons, a season timer, and an animator that
 * plays reshuffle and league up or down sequences. initStartLeague rebuilds every ribbon element
 * and its tooltip, renames ribbon objects to Current and Next for a league change, then starts a
 * coroutine that sets animator parameters two frames later. If the window is inactive at that
 * moment, the arguments are stored and replayed from OnEnable. _onAnimation is set whenever a
 * sequence starts and cleared by Update once layer 0 reaches the Stay state; while it is set,
 * tooltip clicks and the timer-driven reshuffle are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using Common;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.League {
  public class LeagueWindow : GUIDialog {
    [SerializeField]
    Text timerText;

    [SerializeField]
    TMPro.TextMeshProUGUI infoText;

    [SerializeField]
    GameObject ribbon;

    [SerializeField]
    RibbonElement[] leagueRibbonElements;

    [SerializeField]
    public DivisionView divisionView;
    [SerializeField]
    GUILocalized guiLocalized;

    [SerializeField]
    Animator animator;

    /// <summary>
    /// Alpha applied to icons of leagues whose info is not active; 0.5 halves their opacity.
    /// </summary>
    [SerializeField]
    float alphaLocked = 0.5f;

    /// <summary>
    /// Forwarded to divisionView in Start; the delegate value present at Start is what gets
    /// subscribed, so it must be assigned before then.
    /// </summary>
    public System.Action<Data.GameObjects.Clan.GOClanMeta> onClanWarClick;
    public System.Action onReshuffleStart;

    private LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();
    private readonly LazyInjection<Platform.IResourceManager> _resourceManager = new LazyInjection<Platform.IResourceManager>();

    /// <summary>
    /// Index into leagueOrder and leagueRibbonElements of the clan's league; a negative value skips
    /// the highlight in setCurrentLeagueParam and makes setLvlChangeState mark element 0 as Next.
    /// </summary>
    int _currentLeague;

    /// <summary>
    /// True from the start of a reshuffle or league-change sequence until Update sees the Stay
    /// state.
    /// </summary>
    bool _onAnimation = false;

    /// <summary>
    /// Arguments of an initStartLeague call made while the window was inactive; OnEnable replays
    /// them once both are set.
    /// </summary>
    int? _defferedCurrentLeague;
    int? _defferedChangeLeague;
    Data.GameObjects.League.LeagueRibbonInfo[] _defferedLeagueOrder;

    Tooltip _leagueToolTip;

    protected override void Start() {
      base.Start();

      divisionView.onClanWarClick += onClanWarClick;
    }

    protected override void OnDestroy() {
      divisionView.onClanWarClick -= onClanWarClick;

      base.OnDestroy();
    }

    public void Update() {
      // Checks layer 0 only; the flag stays set while any other state of that layer plays.
      if (animator.GetCurrentAnimatorStateInfo(0).IsName("Stay") && _onAnimation) {
        _onAnimation = false;
      }
    }

    void OnEnable() {
      if (_defferedCurrentLeague.HasValue && _defferedChangeLeague.HasValue) {
        int currentLeague = _defferedCurrentLeague.Value;
        int changeLeague = _defferedChangeLeague.Value;

        // Cleared before the replay because initStartLeague turns the object off and on, which
        // calls OnEnable again; with the values still set it would recurse.
        _defferedCurrentLeague = null;
        _defferedChangeLeague = null;

        initStartLeague(currentLeague, changeLeague, _defferedLeagueOrder, false);
      }
    }

    [ContextMenu("test")]
    public void testStartLeague() {
      _guiTimer.instance.tryRemoveTimer(timerText);

      // Editor test: league index 1, changeLeague 1 (a level-up), order taken from the league
      // model.
      initStartLeague(1, 1, TheGame.ioc.getClass<GameGUI.Windows.Clan.ILeagueModel>().leagueOrder.ToArray(), false);
    }

    public void setTimer(long stopTime) {
      if (stopTime > 0) {
        timerText.gameObject.SetActive(true);

        _guiTimer.instance.createUpdateTimer(
          GUITimerSettings.fromStop(timerText, stopTime)
            .apply(time => {

              // Evaluated on every timer tick: once remaining time drops to the league's
              // reshuffling_time, a slow reshuffle starts, and _onAnimation keeps later ticks from
              // restarting it until Update clears the flag.
              if (time.TotalSeconds <= ClanGOHelper.playerClanData.league.reshuffling_time &&
                !_onAnimation) {
                setReshufflingState(false);
              }

              return string.Format(
                TheGame.ioc.getClass<Data.ILocalization>().localizedOrKey("clans/league/season_timer"),
                TimeFormatter.formatTimeShortTimer(time));
            }));
      } else {
        // A stopTime of zero or less removes the timer and hides its text.
        _guiTimer.instance.tryRemoveTimer(timerText);
        timerText.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// InitStartClanLeague
    /// </summary>
    /// <param name="currentLeague">current clan league index</param>
    /// <param name="changeLeague">if == 1 - level up, other non-zero - level down, if == 0 - only reshuffle</param>
    /// <param name="leagueOrder">All leagues infos</param>
    public void initStartLeague(int currentLeague, int changeLeague,
      Data.GameObjects.League.LeagueRibbonInfo[] leagueOrder, bool isInit) {
      // Read before anything changes: a ribbon below -300 on the local y axis counts as already in
      // the reshuffle position, which later selects the fast reshuffle trigger.
      bool isInReshuffling = ribbon.transform.localPosition.y < -300f;
      // Also read before the object is deactivated below; it decides between reactivating now and
      // deferring to OnEnable.
      bool isOpen = gameObject.activeSelf;

      timerText.gameObject.SetActive(true);

      ribbon.SetActive(true);
      gameObject.SetActive(false);

      _currentLeague = currentLeague;

      // changeLeague 1 means up, any other non-zero value means down (for example -1), and 0 means
      // a plain reshuffle with no renaming.
      if (changeLeague != 0) {
        setLvlChangeState(changeLeague == 1);
      }

      // leagueRibbonElements must hold at least leagueOrder.Length entries, because both are
      // indexed by i.
      for (var i = 0; i < leagueOrder.Length; i++) {
        setCurrentLeagueParam(i, i == _currentLeague);

        // Cleared first so repeated calls do not stack tooltip handlers on the same button.
        leagueRibbonElements[i].button.onClick.RemoveAllListeners();

        leagueRibbonElements[i].image.sprite = GUIUtils.getBundledSprite(
          _resourceManager.instance, "Leagues", leagueOrder[i].imgName);

        string tooltipInfo = string.Empty;
        string leagueInd = string.Empty;

        object[] tooltipParam = new object[2];

        // A locked league right after the current one gets league_lock with clan counts
        // (clansInDivision 20 and clansInMaxLeague 15 give parameters 5 and 20); a locked league
        // further up gets league_farlock; an active league with no divisions gets league_unlock;
        // otherwise the league id with division count and clans per division.
        if (!leagueOrder[i].isActive) {
          leagueRibbonElements[i].image.color =
            GUIUtils.alphaTo(leagueRibbonElements[i].image.color, alphaLocked);

          if (i == _currentLeague + 1) {
            tooltipInfo = "league_lock";

            tooltipParam[0] = leagueOrder[i].clansInDivision - leagueOrder[i].clansInMaxLeague;
            tooltipParam[1] = leagueOrder[i].clansInDivision;
          } else {
            tooltipInfo = "league_farlock";
          }
        } else if (leagueOrder[i].divisionCount == 0) {
          tooltipInfo = "league_unlock";
        } else {
          tooltipInfo = leagueOrder[i].id;

          tooltipParam[0] = leagueOrder[i].divisionCount;
          tooltipParam[1] = leagueOrder[i].clansInDivision;
        }

        // Overrides the choice above: the first league, when locked, always shows league_unlock.
        if (i == 0 && !leagueOrder[i].isActive) {
          tooltipInfo = "league_unlock";
        }

        leagueInd = string.Format("dialog/hover/league/{0}/name",
          leagueOrder[i].id);

        // Settings and title key are created inside the loop, so each click handler captures its
        // own league's values.
        Tooltip.Settings tooltipSettings = new Tooltip.Settings(leagueRibbonElements[i].tooltipAnchor,
          tooltipInfo, null, tooltipParam);

        leagueRibbonElements[i].button.onClick.AddListener(() => {
          if (!_onAnimation) {
            _leagueToolTip = TheGame.ioc.getClass<IGUILoader>().loadPanel<Tooltip>(transform);

            _leagueToolTip.show(tooltipSettings);
            _leagueToolTip.updateTitle(leagueInd);
          }
        });
      }

      // An inactive window stores the arguments so OnEnable can run the whole setup again when it
      // is shown.
      if (isOpen) {
        gameObject.SetActive(true);
      } else {
        _defferedCurrentLeague = currentLeague;
        _defferedChangeLeague = changeLeague;
        _defferedLeagueOrder = leagueOrder;
      }

      // Re-enabled here because setLvlChangeState disables it while the ribbon objects are
      // renamed.
      animator.enabled = true;

      StartCoroutine(initAnimatorParams(changeLeague != 0, isInReshuffling, isInit));
    }

    IEnumerator initAnimatorParams(bool isLeagueChange, bool isInReshuffling, bool isInit) {
      //waiting 2 frames to avoid setting animator params before animator sets current parameters.
      yield return null;
      yield return null;

      animator.SetBool("isLeagueChange", isLeagueChange);

      // Precedence: a league change always plays the fast reshuffle through setReshufflingState;
      // otherwise a ribbon already lowered gets the fast trigger directly; otherwise, unless this
      // is the first setup, both reshuffle parameters are reset; a first setup with no change
      // leaves the animator untouched.
      if (isLeagueChange) {
        setReshufflingState(true);
      } else if (isInReshuffling) {
        animator.SetBool("reshuffling", false);
        animator.SetTrigger("fastReshuffling");
      } else if (!isInit) {
        animator.SetBool("reshuffling", false);
        animator.ResetTrigger("fastReshuffling");
      }
    }

    void setReshufflingState(bool isFastReshuffling) {
      changeRibbonGONames();

      animator.enabled = true;

      // Each branch clears the other parameter so only one reshuffle variant is armed at a time.
      if (isFastReshuffling) {
        animator.SetTrigger("fastReshuffling");
        animator.SetBool("reshuffling", false);
      } else {
        animator.ResetTrigger("fastReshuffling");
        animator.SetBool("reshuffling", true);
      }

      guiLocalized.translate("shuffling", infoText);

      _onAnimation = true;

      if (_leagueToolTip != null) {
        _leagueToolTip.close();
      }

      if (onReshuffleStart != null) {
        onReshuffleStart();
      }
    }

    /// <summary>
    /// For currentLeague 2 going up, element 2 becomes Current and element 3 Next; nothing becomes
    /// Next when there is no neighbour in that direction.
    /// </summary>
    void setLvlChangeState(bool isUp) {
      animator.enabled = false;

      guiLocalized.translate(isUp ? "up" : "down", infoText);

      _onAnimation = true;

      changeRibbonGONames();

      if (_currentLeague >= 0) {
        //init Next & Current object names
        leagueRibbonElements[_currentLeague].rect.transform.parent.name = "Current";

        if (isUp && _currentLeague + 1 < leagueRibbonElements.Length) {
          leagueRibbonElements[_currentLeague + 1].rect.transform.parent.name = "Next";
        }

        if (!isUp && _currentLeague - 1 >= 0) {
          leagueRibbonElements[_currentLeague - 1].rect.transform.parent.name = "Next";
        }
      } else {
        leagueRibbonElements[0].rect.transform.parent.name = "Next";
      }
    }

    /// <summary>
    /// Resets every parent name to League 1..N (1-based), removing any Current or Next label left
    /// by an earlier change.
    /// </summary>
    void changeRibbonGONames() {
      for (var i = 0; i < leagueRibbonElements.Length; i++) {
        leagueRibbonElements[i].rect.transform.parent.name = "League " + (i + 1);
      }
    }

    /// <summary>
    /// The current league is scaled to 1.1 and shows its enabled background; all others scale to 1
    /// and show the disabled background. Nothing changes while _currentLeague is negative.
    /// </summary>
    void setCurrentLeagueParam(int leagueId, bool isCurrentLeague) {
      if (_currentLeague >= 0) {
        var rect = leagueRibbonElements[leagueId].rect;

        rect.transform.localScale = isCurrentLeague ? new Vector3(1.1f, 1.1f, 1.1f) : new Vector3(1f, 1f, 1f);

        RibbonElement leagueRibbonElement = leagueRibbonElements[leagueId];

        leagueRibbonElement.bkg_dis.color = GUIUtils.alphaTo(leagueRibbonElements[leagueId].bkg_dis.color,
          isCurrentLeague ? 0 : 1);
        leagueRibbonElement.bkg_en.color = GUIUtils.alphaTo(leagueRibbonElements[leagueId].bkg_en.color,
          isCurrentLeague ? 1 : 0);
        // Every element gets the same fixed 300 by 120 size for its enabled background.
        leagueRibbonElement.bkg_en.rectTransform.sizeDelta = new Vector2(300, 120);
      }
    }

    public void clearLadderDataSource() {
      divisionView.clearDataSources();
    }

    public void setLadderDataSource(List<Data.GameObjects.Clan.GOClanMeta> clanDataSource) {
      divisionView.SetupPoolItem(clanDataSource);
    }
  }
}
