/*
 * The clan create and edit dialog. Awake builds the tabs and the public/private toggle and wires
 * the buttons; initImages then fills four icon grids and the country list and preselects defaults;
 * setEditMode can afterwards switch the dialog to editing an existing clan. Clicking a grid icon
 * updates the _currentLogo preview, retints the related sprite grid and clears the other
 * selections in the same grid. The create and edit buttons pack the name, type, the logo's
 * formattedId, the selected flag and the rating and power strings into ClanCreateParams for
 * onCreate or onEdit. The create button stays hidden behind a lock button until a name is typed
 * and a price has arrived.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using GameGUI.Windows.Clan;
using Game.Clan.ClanWar;
using Data.Server.Clan;
using GameGUI.Widgets;
using Data;
using Game.Clan;
using Data.GameObjects.Clan;
using Game.Auxiliary;

namespace GameGUI.Windows.Clan
{
    public class ClanCreateWindow : GUIDialog
    {
        public event Action<ClanCreateParams> onCreate;
        public event Action<ClanCreateParams> onEdit;
        public event Action<string>            onChangeName;
        public event Action                    onDelete;

        [SerializeField] private Text               _windowName;
        [SerializeField] private ClanIconItem       _currentLogo;
        [SerializeField] private InputField         _clanNameInput;
        [SerializeField] private GameObject         _clanEditGO;
        [SerializeField] private Text               _clanName;
        [SerializeField] private Button             _changeNameButton;
        [SerializeField] private GameObject         _changeNameWindowGO;
        [SerializeField] private PayElement         _createButton;
        [SerializeField] private Button             _lockCreateButton;
        [SerializeField] private GameObject         _lockButtonText;
        [SerializeField] private GameObject         _lockButtonIcon;

        [SerializeField] private Button        _editButton;
        [SerializeField] private Button        _deleteButton;
        [SerializeField] private Image         _deleteButtonImg;
        [SerializeField] private GameObject    _chaneItem;

        [SerializeField] private TabPanel      _tabPanel;
        [SerializeField] private GameObject[]  _tabsContent;
        
        [SerializeField] private ClanIconItem            _gridItem;
        [SerializeField] private GridLayoutGroup         _backImgContainer;
        [SerializeField] private GridLayoutGroup         _colorBackImgContainer;
        [SerializeField] private GridLayoutGroup         _emblemImgContainer;
        [SerializeField] private LayoutElement           _emblemLayout;
        [SerializeField] private GridLayoutGroup         _colorEmblemImgContainer;
        [SerializeField] private TabPanel                _accessToggle;
        [SerializeField] private InputField              _ratingInput;
        [SerializeField] private InputField              _powerInput;
        [SerializeField] private Button                  _ratingIcon;
        [SerializeField] private Button                  _powerIcon;
        [SerializeField] private ClanFlagList            _countryFlags;

        private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();

        /// <summary>
        /// Set by the presenter before show. While true, delete shows a tooltip instead of asking
        /// for confirmation, and edit mode gives the delete button its locked sprite.
        /// </summary>
        public bool                  isClanInWar;

        private List<ClanImages.ColourTemplate>        _colorHexList;
        private List<ClanImages.ImageTemplate>         _emblemsNameList;
        private List<ClanImages.ImageTemplate>         _backgroundNameList;
        private List<ClanIconItem>                     _backIcons;
        private List<ClanIconItem>                     _backColorIcons;
        private List<ClanIconItem>                     _emblemIcons;
        private List<ClanIconItem>                     _emblemColorIcons;
        private Data.Server.Clan.ClanType              _selectedClanType;
        /// <summary>
        /// Guards edit and delete against repeated taps. Only the closing of the delete warning
        /// resets it, so after an edit press both buttons stay inert while the window remains open.
        /// </summary>
        private bool                                   _isBtnPress;
        private RecompenseHelper                       _price;

        /// <summary>
        /// Number of columns per emblem row, used with LabelHeight to size the emblem section in
        /// fillEmblemIcons.
        /// </summary>
        private const int                              MaxImgColumn = 9;
        private const int                              LabelHeight = 120;
        private const string                           Clan_create_unavailable = "clan_create_unavailable";
        private const string                           Collection_power = "collection_power";
        private const string                           Player_rating = "player_rating";

        private                ChangeNameWindow        _changeNameWindow;
        
        /// <summary>
        /// Any assignment, including null, re-evaluates the create button lock, since the price is
        /// one of the two unlock conditions.
        /// </summary>
        public RecompenseHelper price
        {
            set
            {
                _createButton.required = value;
                changeCreateButtonLock();
            }
        }

        public string clanName
        {
            set
            {
                _clanName.text = value;
            }
        }
        /// <summary>
        /// Tabs are set up first, then the toggle, so _selectedClanType holds its public default
        /// before any create press. The rating and power inputs start at "0".
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            initTabPanel();
            changeTab(0);
            initToggled();
            _ratingInput.text = "0";
            _powerInput.text = "0";

            _isBtnPress = false;
            loadingActive = false;
            changeCreateButtonLock();
            // Runs only after the pay element's check succeeds. The loading overlay stays up until
            // the presenter's error handler clears it or the clan update closes the window.
            _createButton.onClickedCheckSuccess += () =>
            {
                loadingActive = true;
                onCreate(new ClanCreateParams(_clanNameInput.text, _selectedClanType, _currentLogo.formattedId, _countryFlags.selectedFlag, _ratingInput.text, _powerInput.text));
            };

            _editButton.onClick.RemoveAllListeners();
            _editButton.onClick.AddListener(() =>
            {
                if (!_isBtnPress)
                {
                    _isBtnPress = true;
                    // Edit sends the displayed _clanName text, because the name input field is
                    // hidden in edit mode.
                    onEdit(new ClanCreateParams(_clanName.text, _selectedClanType, _currentLogo.formattedId, _countryFlags.selectedFlag, _ratingInput.text, _powerInput.text));
                    loadingActive = true;
                }
            });

            _deleteButton.onClick.RemoveAllListeners();
            _deleteButton.onClick.AddListener(() =>
            {
                if (!isClanInWar)
                {
                    if (!_isBtnPress)
                    {
                        _isBtnPress = true;
                        // Deletion needs confirmation. onOk raises onDelete and closes the dialog,
                        // and closing the warning, confirmed or not, frees the buttons again.
                        var msgBox = SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.DeleteClan, null);
                        msgBox.onOk += () =>
                        {
                            if (onDelete != null)
                            {
                                onDelete();
                            }
                            close();
                        };
                        msgBox.onClosing += (IGUIDialog obj) =>
                        {
                            _isBtnPress = false;
                        };
                    }
                }
                else
                {
                    Tooltip.show("clan_in_war", _deleteButton);
                }
            });

            _ratingIcon.onClick.AddListener(() =>
            {
                Tooltip.show(Player_rating, _ratingIcon);
            });

            _powerIcon.onClick.AddListener(() =>
            {
                Tooltip.show(Collection_power, _powerIcon);
            });

            _clanNameInput.onValueChanged.AddListener((string arg) =>
            {
                changeCreateButtonLock();
            });
            _changeNameButton.onClick.RemoveAllListeners();
            _changeNameButton.onClick.AddListener(showChangeName);
        }

        //Change name
        private void showChangeName()
        {
            // The change-name panel is instantiated once under this window and reused. Removing
            // the handler before adding it keeps exactly one subscription across repeated opens.
            if(_changeNameWindow == null)
            {
                _changeNameWindow = Instantiate(_changeNameWindowGO, transform).GetComponent<ChangeNameWindow>();
            }
            _changeNameWindow.currentName = _clanName.text;
            _changeNameWindow.descriptionLoc = "clan";
            // The rename price is read from the player's clan settings rather than from the create
            // price.
            _changeNameWindow.price = ClanGOHelper.playerClanData.settings.name_change_price;
            _changeNameWindow.onNameChange -= changeName;
            _changeNameWindow.onNameChange += changeName;
            _changeNameWindow.show();
        }

        /// <summary>
        /// Updates the displayed name straight away, then forwards it so the presenter can pass it
        /// to the model.
        /// </summary>
        private void changeName(string name)
        {
            _clanName.text = name;
            if(onChangeName != null)
            {
                onChangeName(name);
            }
        }

        /// <summary>
        /// The create button is visible only when the name is non-empty and a price is set;
        /// otherwise the lock button takes its place. With no price the lock shows its icon and has
        /// no tooltip. With a price but no name it shows its text and the "clan_create_unavailable"
        /// tooltip. Listeners are cleared first because this runs on every keystroke.
        /// </summary>
        private void changeCreateButtonLock()
        {
            bool isActive = !string.IsNullOrEmpty(_clanNameInput.text) && _createButton.required != null;
            _lockCreateButton.gameObject.SetActive(!isActive);
            _createButton.gameObject.SetActive(isActive);
            _lockButtonText.SetActive(_createButton.required != null);
            _lockButtonIcon.SetActive(_createButton.required == null);
            _lockCreateButton.onClick.RemoveAllListeners();
            if (_createButton.required != null)
            {
                _lockCreateButton.onClick.AddListener(() =>
                {
                    Tooltip.show(Clan_create_unavailable, _lockCreateButton);
                });
            }
        }

        private void fillBackIcons()
        {
            _backIcons = new List<ClanIconItem>();
            foreach (ClanImages.ImageTemplate item in _backgroundNameList)
            {
                _backIcons.Add(createGridItem(ImageType.Background, item.id));
            }
        }

        private void fillEmblemIcons()
        {
            _emblemIcons = new List<ClanIconItem>();
            foreach (ClanImages.ImageTemplate item in _emblemsNameList)
            {
                _emblemIcons.Add(createGridItem(ImageType.Emblem, item.id));
            }
            // Height is count × (cell height + spacing) / 9 + 120, in float arithmetic. For
            // example, 18 emblems with 100 px cells and 10 px spacing give 18×110/9+120 = 340, and
            // 20 emblems give about 364.4.
            _emblemLayout.preferredHeight = _emblemIcons.Count * (_emblemImgContainer.cellSize.y + _emblemImgContainer.spacing.y) / MaxImgColumn + LabelHeight;
        }

        /// <summary>
        /// Each colour creates two tiles, one in the back-colour grid and one in the emblem-colour
        /// grid, so both lists share the index order of _colorHexList.
        /// </summary>
        private void fillColorIcons()
        {
            _backColorIcons = new List<ClanIconItem>();
            _emblemColorIcons = new List<ClanIconItem>();
            foreach (ClanImages.ColourTemplate item in _colorHexList)
            {
                _backColorIcons.Add(createGridItem(ImageType.BackColor, item.id));
                _emblemColorIcons.Add(createGridItem(ImageType.EmblemColor, item.id));
            }
        }

        private void fillCountryList(List<string> countriesList)
        {
            _countryFlags.updateFlagList(countriesList);
        }

        /// <summary>
        /// Chooses the parent grid from the image type. Each copy is forced active with unit scale,
        /// and it is subscribed before init so the tile's clicks reach OnClickGridItem.
        /// </summary>
        private ClanIconItem createGridItem(ImageType imageType, string id)
        {
            Transform itemParentTransform = null;
            switch(imageType)
            {
                case ImageType.Background:
                    itemParentTransform = _backImgContainer.transform;
                    break;
                case ImageType.BackColor:
                    itemParentTransform = _colorBackImgContainer.transform;
                    break;
                case ImageType.Emblem:
                    itemParentTransform = _emblemImgContainer.transform;
                    break;
                case ImageType.EmblemColor:
                    itemParentTransform = _colorEmblemImgContainer.transform;
                    break;
            }
            GameObject itemGO = Instantiate(_gridItem.gameObject, itemParentTransform);
            itemGO.transform.localScale = Vector3.one;
            itemGO.SetActive(true);
            ClanIconItem item = itemGO.GetComponent<ClanIconItem>();
            item.ClickGridItem += OnClickGridItem;
            item.init(imageType, id);
            return item;
        }

        /// <summary>
        /// Besides updating the preview, a back colour retints the foreground of the background
        /// icons and an emblem colour retints the emblem icons, so those grids preview the chosen
        /// colour.
        /// </summary>
        private void OnClickGridItem(ImageType imageType, string id)
        {
            _currentLogo.changeLogo(imageType, id);

            if (imageType == ImageType.BackColor)
            {
                foreach (ClanIconItem item in _backIcons)
                {
                    item.changeItemColor(id);
                }
            }
            if (imageType == ImageType.EmblemColor)
            {
                foreach (ClanIconItem item in _emblemIcons)
                {
                    item.changeItemColor(id);
                }
            }

            unSelectedItems(imageType, id);
        }

        /// <summary>
        /// An index of -1, as FindIndex returns on a miss, falls back to the first tile. Each
        /// selectItem raises ClickGridItem, which runs OnClickGridItem, so this also updates the
        /// preview logo and clears sibling selections.
        /// </summary>
        private void selectAvatarElements(int back, int emblem, int backColor, int emblemColor)
        {
            _backIcons[back > -1 ? back : 0].selectItem(ImageType.Background);
            _emblemIcons[emblem > -1 ? emblem : 0].selectItem(ImageType.Emblem);
            _backColorIcons[backColor > -1 ? backColor : 0].selectItem(ImageType.BackColor);
            _emblemColorIcons[emblemColor > -1 ? emblemColor : 0].selectItem(ImageType.EmblemColor);
        }

        private void selectFlag(string flagId)
        {
            _countryFlags.selectFlag(flagId);
        }

        /// <summary>
        /// Compares by GameObject name, which init set to the element id, so only the chosen tile
        /// keeps its highlight.
        /// </summary>
        private void unSelectedItems(ImageType imageType, string id)
        {
            switch (imageType)
            {
                case ImageType.Background:
                    foreach (ClanIconItem item in _backIcons)
                    {
                        if (item.name != id)
                            item.unSelectItem();
                    }
                    break;
                case ImageType.Emblem:
                    foreach (ClanIconItem item in _emblemIcons)
                    {
                        if (item.name != id)
                            item.unSelectItem();
                    }
                    break;
                case ImageType.BackColor:
                    foreach (ClanIconItem item in _backColorIcons)
                    {
                        if (item.name != id)
                            item.unSelectItem();
                    }
                    break;
                case ImageType.EmblemColor:
                    foreach (ClanIconItem item in _emblemColorIcons)
                    {
                        if (item.name != id)
                            item.unSelectItem();
                    }
                    break;
            }

        }

        /// <summary>
        /// The tab order has to match the order of _tabsContent: background, emblem, then other.
        /// </summary>
        private void initTabPanel()
        {
            string[] stringsTab = new List<string> {_localization.instance.localizedOrKey("dialog/clan_create/background_select"),
                _localization.instance.localizedOrKey("dialog/clan_create/emblem_select"),
                _localization.instance.localizedOrKey("dialog/clan_create/tab/other")}.ToArray();
            _tabPanel.init(stringsTab);
            _tabPanel.current = 0;
            _tabPanel.onSelected += changeTab;
        }

        /// <summary>
        /// Hides every content panel and shows only the one at index; an index beyond _tabsContent
        /// throws.
        /// </summary>
        private void changeTab(int index)
        {
            foreach(GameObject go in _tabsContent)
            {
                go.SetActive(false);
            }
            _tabsContent[index].SetActive(true);
        }

        private void initToggled()
        {
            string[] toggleStrings = new List<string> {_localization.instance.localizedOrKey("dialog/clan_create/type/toggle/public"),
                _localization.instance.localizedOrKey("dialog/clan_create/type/toggle/private")}.ToArray();
            _accessToggle.init(toggleStrings);
            _accessToggle.current = 0;
            _accessToggle.onSelected += changeAcces;
            _selectedClanType = Data.Server.Clan.ClanType.tpublic;
        }

        /// <summary>
        /// Index 0 maps to enum value 0 and any other index to 1; initToggled treats tpublic as the
        /// index-0 value.
        /// </summary>
        private void changeAcces(int index)
        {
            _selectedClanType = (Data.Server.Clan.ClanType)(index == 0 ? 0 : 1);
        }

        /// <summary>
        /// Must run before setEditMode and before any selection, because the grids are built here.
        /// Each list needs at least one entry, since the defaults index into the grids: the first
        /// background, emblem and back colour, and the last colour for the emblem. For 5 colours
        /// the emblem colour default is index 4.
        /// </summary>
        public void initImages(List<ClanImages.ColourTemplate> colorsList, List<ClanImages.ImageTemplate> emblemList, List<ClanImages.ImageTemplate> backList, List<string> countriesList, string country)
        {
            _colorHexList = colorsList;
            _backgroundNameList = backList;
            _emblemsNameList = emblemList;

            fillBackIcons();
            fillColorIcons();
            fillEmblemIcons();
            fillCountryList(countriesList);
            selectAvatarElements(0, 0, 0, _colorHexList.Count - 1);
            selectFlag(country);
        }

        /// <summary>
        /// Hides the name input and create controls and shows the edit section and rename item. The
        /// avatar string is split in the same order formattedId writes it. The back colour is
        /// looked up by elementId and the other parts by name, both set to the same id by init.
        /// </summary>
        public void setEditMode(GOInnerClanInfo clanInfo)
        {
            _windowName.text = _localization.instance.localizedOrKey("dialog/clan_edit/title");
            _clanEditGO.gameObject.SetActive(true);
            _clanNameInput.gameObject.SetActive(false);
            _createButton.gameObject.SetActive(false);
            _lockCreateButton.gameObject.SetActive(false);
            _chaneItem.gameObject.SetActive(true);

            _clanName.text = clanInfo.name;
            _accessToggle.current = (clanInfo.type == Data.GameObjects.Clan.ClanType.tprivate) ? 1 : 0;
            // Unlike updateAvatar, this keeps empty parts, so "b1;;e3;c4" still has four entries
            // and the missing colour falls back to the first tile.
            string[] avatar = clanInfo.avatar.Split(';');
            if (avatar.Length == 4)
            {
                selectAvatarElements(_backIcons.FindIndex(x => x.name == avatar[0]),
                    _emblemIcons.FindIndex(x => x.name == avatar[2]),
                    _backColorIcons.FindIndex(x => x.elementId == avatar[1]),
                    _emblemColorIcons.FindIndex(x => x.name == avatar[3]));
            }

            // The flag is reselected only when the stored region differs from the current
            // selection.
            if (_countryFlags.selectedFlag != clanInfo.region)
            {
                selectFlag(clanInfo.region);
            }

            if (isClanInWar)
            {
                _deleteButtonImg.sprite = GUIConstant.ButtonLocked;
            }

            // The stored thresholds are shown as text; the edit button sends them back as these
            // strings.
            _ratingInput.text = clanInfo.min_rating.ToString();
            _powerInput.text = clanInfo.min_power.ToString();
        }
    }
}
