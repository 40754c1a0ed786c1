/*
 * Shows one person row in a carousel: a lazily loaded profile view, formatted power and rating
 * numbers, tooltip icons and an optional context submenu opened by a button. Its owner calls
 * SetEnvironment to hand in click and unfocus callbacks plus the local player id, then calls Init
 * or SetData for each item. setCustomback uses that id to color the local player's row
 * differently. Clicking the profile view asks the owner to unfocus items through the same
 * callback.
 */
using Data.GameObjects;
using Game;
using GameGUI;
using GameGUI.Windows;
using Platform;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace GameGUI.Windows
{
  public class PersonElement<T> : MonoBehaviour, ICarouselItem<T>, IDisposable
  {
    const string Collection_power = "collection_power";
    const string Player_rating = "player_rating";

    #region UI References
    
    [SerializeField] protected GUILocalized guiLocalized;
    [SerializeField] protected Image backImg;
    [SerializeField] protected Image backPositionImg;
    public                     ProfileView profileView;
    [SerializeField] GameObject _profileViewGO;
    [SerializeField] protected TextMeshProUGUI power;
    [SerializeField] protected TextMeshProUGUI score;
    [SerializeField] protected Button clickElement;
    [SerializeField] protected Image clickElementImg;
    [SerializeField] protected Transform clickElementArrow;
    [SerializeField] protected Image line;
    [SerializeField] protected GameObject context;
    [SerializeField]
    Button _ratingIcon;
    [SerializeField]
    Button _powerIcon;

    #endregion


    #region Properties and Fields

    protected string id;
    [System.NonSerialized]
    public  string user_id;
    protected bool contextClickable = true;
    string personName;
    ProfileStatus personStatus;

    #endregion


    #region Public Members
    
    /// <summary>
    /// setCustomback compares this with id to recognise the local player's row.
    /// </summary>
    public string playerId { get; private set; }

    public void SetEnvironment(string userID)
    {
      playerId = userID;
    }

    #endregion
    protected Color _backPositionImgOrgColor;

    event Action<string> _onItemClick;
    event Action _onItemsUnfocus;
    public T Data { get; set; }
    public RectTransform Rect { get { return (RectTransform)transform; } }

    public Button powerIcon
    {
      get
      {
        return _powerIcon;
      }
      set
      {
        _powerIcon = value;
      }
    }



    protected virtual void Awake()
    {
      // Remembers the designer-set color so Clear can restore it after highlighting.
      if (backPositionImg != null)
        _backPositionImgOrgColor = backPositionImg.color;
    }

    /// <summary>
    /// Use this for initialization
    /// </summary>
    public virtual void Start()
    {
      updateProfileView();
      if (context != null)
      {
        context.SetActive(false);
      }
      // Runs after updateProfileView, so a profile loaded from _profileViewGO exists before it is
      // initialised and subscribed; OnDestroy removes the same handler.
      profileView.init(100);
      profileView.onProfileClick += unfocusContext;
    }

    public virtual void OnDestroy()
    {
      if (profileView != null)
        profileView.onProfileClick -= unfocusContext;
    }

    public void Init(T data)
    {
      if (context != null)
      {
        context.SetActive(false);
        // Resetting the arrow together with the closed submenu keeps their states matched when a
        // row is reused for new data.
        clickElementArrow.localRotation = Quaternion.Euler(0, 0, 0);
      }
      SetData(data);
    }

    public virtual void SetData(T data)
    {
      Data = data;

      updateProfileView();

      if (context != null)
      {
        // Listeners are cleared before re-adding because SetData runs again for each new item.
        // Without this, one click would fire every earlier handler.
        clickElement.onClick.RemoveAllListeners();
        clickElement.onClick.AddListener(() => 
        {
          if (contextClickable)
          {
            var currentState = context.activeSelf;
            context.SetActive(!currentState);
            // The arrow turns to 180 degrees when the submenu opens and back to zero when it
            // closes.
            clickElementArrow.localRotation = Quaternion.Euler(0, 0, currentState ? 0 : 180);
            if (_onItemClick != null)
              _onItemClick(id);
          }
          else
          {
            // When the context is not clickable, a click only asks the owner to unfocus items.
            unfocusContext();
          }
        });
      }
 
      if (_ratingIcon != null)
      {
        _ratingIcon.onClick.RemoveAllListeners();
        _ratingIcon.onClick.AddListener (() =>
        {
          Tooltip.show(Player_rating, _ratingIcon);
        });
      }

      if(_powerIcon != null)
      {
        _powerIcon.onClick.RemoveAllListeners();
        _powerIcon.onClick.AddListener(() =>
        {
          Tooltip.show(Collection_power, _powerIcon);
        });
      }
    }
    
    public void SetEnvironment(Action<string> onItemClick, Action onItemsUnfocus, string playerID)
    {
      _onItemClick = onItemClick;
      _onItemsUnfocus = onItemsUnfocus;
      SetEnvironment(playerID);
    }

    public virtual void Clear()
    {
      setOrgPositionColor();
    }

    public void Dispose()
    {
    }

    public void setUserInfo(GOUserInfoWrapper userInfo)
    {
      if (power != null)
      {
        power.text = userInfo != null ? GUIUtils.formatNumber(userInfo.data.power) : string.Empty;
      }
      if (score != null)
      {
        score.text = userInfo != null ? GUIUtils.formatNumber(userInfo.data.rating) : string.Empty;
      }
      // With no user info, both numbers go blank, user_id becomes "-1" and the profile view is
      // emptied. A user with no name is shown by id alone.
      user_id = userInfo != null ? userInfo.id : "-1";
      if (userInfo != null)
      {
        if (string.IsNullOrEmpty(userInfo.data.name))
        {
          profileView.update(user_id, null, false);
        }
        else
        {
          profileView.updateView(user_id, userInfo.data);
        }
      }
      else
      {
        profileView.setEmpty();
      }
    }

    public void setUserInfo(string userId, bool isClanMember)
    {
      // Only clan members get an id and a profile. Others leave user_id untouched and show an
      // empty profile.
      if (isClanMember)
      {
        user_id = userId;
        profileView.update(user_id, null, false);
      }
      else
      {
        profileView.setEmpty();
      }
    }

    public void closeSubMenu()
    {
      if (context != null)
      {
        context.SetActive(false);
        clickElementArrow.localRotation = Quaternion.Euler(0, 0, 0);
      }
    }

    protected void setCustomback()
    {
      // Applies the default list colors and the info sprite first. Then, when this row's id
      // matches playerId, it overrides them with the local player's colors.
      if (backImg != null)
      {
        backImg.color = GUIConstant.settings.listColors.BackListOther;
      }
      changeLineColor(GUIConstant.settings.listColors.BackListOther);

      if (clickElementImg != null)
      {
        clickElementImg.sprite = GUIConstant.ButtonInfo;
      }

      if (playerId != null && id == playerId)
      {
        if (backImg != null)
        {
          backImg.color = GUIConstant.settings.listColors.BackListMy;
        }
        if (clickElementImg != null)
        {
          changeLineColor(GUIConstant.settings.listColors.BackListMy);
          clickElementImg.sprite = GUIConstant.ButtonAction;
        }
        if (backPositionImg != null)
        {
          backPositionImg.color = (id == playerId) ? GUIConstant.ColorAction : GUIConstant.ColorInfo;
        }
      }
    }

    protected void setCustomProfileBorder(Color color)
    {
      backPositionImg.color = color;
      profileView.updateСustomBorder(color);
    }

    protected void setOrgPositionColor()
    {
      if (backPositionImg != null)
      {
        backPositionImg.color = _backPositionImgOrgColor;
      }
    }

    protected void setContextVisible(bool isAnyButtonActive)
    {
      // Hides the submenu button and divider line when no context action is available.
      line.gameObject.SetActive(isAnyButtonActive);
      clickElement.gameObject.SetActive(isAnyButtonActive);
    }
    void changeLineColor(Color currentColor)
    {
      if (line != null)
      {
        line.color = currentColor;
        var color = line.color;
        // Keeps the given color's channels but replaces its alpha.
        color.a = 255;
        line.color = color;
      }
    }

    void unfocusContext()
    {
      if (_onItemsUnfocus != null)
        _onItemsUnfocus();
    }

    void updateProfileView()
    {
      // Loads the profile widget under _profileViewGO only once. Start and SetData both call this,
      // and whichever runs first creates the widget.
      if (profileView == null && _profileViewGO != null)
        profileView = TheGame.ioc.getClass<IGUILoader>().loadWidget<ProfileView>(_profileViewGO.transform);
    }
  }
}
