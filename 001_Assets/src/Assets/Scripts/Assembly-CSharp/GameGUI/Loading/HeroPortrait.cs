/*
 * Drives one hero card: the portrait image and its material, the rarity ribbon, enhancement stars,
 * gear level, gem and book slots, level text, weight and mercenary timer, plus a layout chosen by
 * card size. The portrait and ribbon materials are per-instance copies made by setRarity and
 * destroyed by the clear methods in OnDestroy, so setRarity must run before colorize or
 * setSaturation. A hero stored in heroTo stays pending until OnEnable, where changeHeroToSaved
 * applies it through initFromCast at the current size and raises onHeroChanged. A stamina change
 * found then is held in a flag until checkRunUpdateStamina fires onStaminaAnimationFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Data;
using Data.GameObjects;
using GameGUI.Widgets;
using GameGUI.Windows.Gear;
using Platform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    
    public class HeroPortrait : ImageWidget
    {
        /// <summary>
        /// One image per enhancement star; setEnhancement shows the first enhanceLevel of them.
        /// </summary>
        [SerializeField] private Image[] _enhancementImages;

        /// <summary>
        /// Indexed by (int)GOHeroRarity, so it needs an entry for every rarity value passed in.
        /// </summary>
        [SerializeField] private Sprite[] _enhanceSprites;

        /// <summary>
        /// Index 0 is used for gear that is not equipped and index 1 for equipped gear, on
        /// collection cards only.
        /// </summary>
        [SerializeField] private Sprite[] _gearSprites;

        [SerializeField] private Image _gearImage;

        /// <summary>
        /// Its text holds the Roman gear level; its image colour and alpha are changed by
        /// setDarkened and showSpecialGear.
        /// </summary>
        [SerializeField] private PortraitInfo _gear;

        [SerializeField] private PortraitInfo _weight;

        [SerializeField] private PortraitInfo _rarity;

        /// <summary>
        /// Container of the gem and book slots; it may be unassigned, so every use is null-checked.
        /// </summary>
        [SerializeField] private GameObject _geamBook;

        /// <summary>
        /// Slot 0 is the book slot; gems fill from the last slot downward.
        /// </summary>
        [SerializeField] private GearItem[] _specialGear;

        [SerializeField] private Image _ribbonBack;

        [SerializeField] private Text _levelText;

        [SerializeField] private Text _squadName;

        [SerializeField] public GameObject _mercIcon;

        [SerializeField] public TextMeshProUGUI _mercRecovery;

        [SerializeField] private RectTransform _portraitRect;

        [SerializeField] private RectTransform _lvlRect;

        [SerializeField] private RectTransform _panelRect;

        [SerializeField] private RectTransform _gearPanelRect;

        [SerializeField] private RectTransform _footerRect;

        [SerializeField] private RectTransform _gearBackRibbon;

        [SerializeField] private RectTransform _specialGearMainRect;

        [SerializeField] private RectTransform[] _specialGearRect;

        [SerializeField] private Image _gearBackImage;

        /// <summary>
        /// Per-instance ribbon material, created lazily by setRarity and destroyed by
        /// clearRibbonMaterial.
        /// </summary>
        private Material _ribbonMaterial;

        /// <summary>
        /// Per-instance portrait material created by setMaterial; colorize and setSaturation
        /// dereference it without a check.
        /// </summary>
        private Material _portraitMaterial;

        private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();

        private readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();



        [NonSerialized]
        public HeroPortraitExperience experience;

        [NonSerialized]
        public HeroPortraitStamina stamina;

        public Action onHeroChanged;

        public Action onStarAnimationFinished;

        public Action onArrowAnimationFinished;

        public Action onStaminaAnimationFinished;

        public Action onPowerUpBuyFinished;

        public Animator animator;

        [NonSerialized]
        public GameObject upgradeReplace;

        [NonSerialized]
        public GameObject addedCount;

        [NonSerialized]
        public TextMeshProUGUI addedCountText;

        [NonSerialized]
        public bool disableEpic;

        [NonSerialized]
        public object hero;

        /// <summary>
        /// Hero waiting to be applied; it is consumed and cleared in OnEnable.
        /// </summary>
        [NonSerialized]
        public object heroTo;

        /// <summary>
        /// Last size given to resizeCard; changeHeroToSaved reuses it when it re-initializes the
        /// card.
        /// </summary>
        public HeroPortrait.HeroPortraitSize curPortraitSize;

        /// <summary>
        /// Set when a queued hero changes stamina, and cleared the first time checkRunUpdateStamina
        /// reads it.
        /// </summary>
        private bool _runUpdateStamina;

        public const string NamePrefix = "HeroPortrait_";

        public const string UnknownHero = "Unknown";

        public const string UnknownPack = "UnknownPack";

        protected override string spritesFolder
        {
            get
            {
                return "HeroesPortraits";
            }
        }

        protected override string imageGOName
        {
            get
            {
                return "HeroPortrait";
            }
        }

        /// <summary>
        /// Reads and writes the enabled flag of the Button on this object, so a Button component is
        /// required.
        /// </summary>
        public bool interactable
        {
            get
            {
                return base.GetComponent<Button>().enabled;
            }
            set
            {
                base.GetComponent<Button>().enabled = value;
            }
        }

        public bool isCollectionCard { get; set; }

        public bool isHire { get; set; }

        public bool isDisableBySelectedMerks { get; set; }

        /// <summary>
        /// Registers the rarity, weight, ribbon, level and star graphics as extra target graphics,
        /// so they follow the button's colour states. Then it hides the gear panel, the
        /// gem-and-book container and every special slot until showGear or showSpecialGear turns
        /// them on.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            ButtonExtended buttonExtended = base.GetComponent<ButtonExtended>();
            buttonExtended.addTargetGraphic(this._rarity.ImageInfo);
            buttonExtended.addTargetGraphic(this._weight.ImageInfo);
            buttonExtended.addTargetGraphic(this._rarity.TextMeshProInfo);
            buttonExtended.addTargetGraphic(this._weight.TextInfo);
            buttonExtended.addTargetGraphic(this._ribbonBack);
            buttonExtended.addTargetGraphic(this._levelText);
            for (int i = 0; i < this._enhancementImages.Length; i++)
            {
                buttonExtended.addTargetGraphic(this._enhancementImages[i]);
            }

            this.toggleGear(false);
            for (int i = 0; i < this._specialGear.Length; i++)
            {
                this._specialGear[i].gameObject.SetActive(false);
            }

            if (this._geamBook != null)
            {
                this._geamBook.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Destroys only a cloned or instanced material, so the shared ribbon material is never
        /// destroyed. Nulling the field makes the next setRarity build a new copy.
        /// </summary>
        public void clearRibbonMaterial()
        {
            if (this._ribbonMaterial.checkMaterialIsCloneOrInstance())
            {
                UnityEngine.Object.DestroyImmediate(this._ribbonMaterial, true);
                this._ribbonMaterial = null;
            }
        }

        private void OnDisable()
        {
            this.onDisableImpl();
        }

        /// <summary>
        /// Resets scale, rotation and CanvasGroup alpha, so the card starts from a neutral state on
        /// its next enable. It also hides the upgrade overlay children, which must exist under
        /// upgradeReplace because the lookup results are dereferenced directly.
        /// </summary>
        public void onDisableImpl()
        {
            base.transform.localScale = Vector3.one;
            base.transform.localRotation = Quaternion.Euler(Vector3.zero);
            base.GetComponent<CanvasGroup>().alpha = 1f;
            if (this.upgradeReplace != null)
            {
                this.upgradeReplace.transform.findChildRecursive("GlowOverlay", false).gameObject.SetActive(false);
                this.upgradeReplace.transform.findChildRecursive("EnhanceStar", false).gameObject.SetActive(false);
                this.upgradeReplace.transform.findChildRecursive("UpgradeArrow", false).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Frees both per-instance materials before the base teardown.
        /// </summary>
        protected override void OnDestroy()
        {
            this.clearPortraitMaterial();
            this.clearRibbonMaterial();
            base.OnDestroy();
        }

        private void OnEnable()
        {
            this.changeHeroToSaved();
        }

        /// <summary>
        /// For a non-white colour the intensity is clamped to 0..0.85 and then inverted: 0.3
        /// becomes 0.7, and 1.0 becomes 0.85 and then 0.15. For white it is only clamped to 0..1.
        /// ColorInLove always forces 0.5. The single resulting value drives both the stamina amount
        /// and the saturation.
        /// </summary>
        public void colorize(Color color, float intensity)
        {
            if (color != Color.white)
            {
                intensity = Mathf.Clamp(intensity, 0f, 0.85f);
                intensity = 1f - intensity;
            }
            else
            {
                intensity = Mathf.Clamp(intensity, 0f, 1f);
            }
            if (color == GUIConstant.ColorInLove)
            {
                intensity = 0.5f;
            }
            this._portraitMaterial.SetColor(ShaderCachedProperties._BlendColor, color);
            this._portraitMaterial.SetFloat(ShaderCachedProperties._StaminaAmount, intensity);
            this._portraitMaterial.SetFloat(ShaderCachedProperties._Saturation, intensity);
        }

        public void setSaturation(float intensity)
        {
            this._portraitMaterial.SetFloat(ShaderCachedProperties._Saturation, intensity);
        }

        public void setDarkened(bool darkened)
        {
            // Darkened cards use 50% grey for both the normal and the highlighted button colour.
            Color color = (!darkened) ? Color.white : new Color(0.5f, 0.5f, 0.5f);
            ButtonExtended component = base.GetComponent<ButtonExtended>();
            ColorBlock colors = component.colors;
            colors.normalColor = (colors.highlightedColor = color);
            // The gear icon alpha drops from 0.3 to 0.1 when the card is darkened.
            this._gear.ImageInfo.color = this._gear.ImageInfo.color.alphaTo((!darkened) ? 0.3f : 0.1f);
            component.colors = colors;
        }

        /// <summary>
        /// A level of 0 hides the label. Any other level restores the label's CanvasGroup alpha to
        /// 1, so the level text needs a CanvasGroup.
        /// </summary>
        public void setLevel(int level)
        {
            if (level == 0)
            {
                this._levelText.gameObject.SetActive(false);
            }
            else
            {
                this._levelText.GetComponent<CanvasGroup>().alpha = 1f;
                this._levelText.text = level.ToString();
                this._levelText.gameObject.SetActive(true);
            }
        }

        public void setMercInfo(bool isMerc, long tomreRecover)
        {
            this.isHire = isMerc;
            if (this._mercIcon != null)
            {
                this._mercIcon.SetActive(isMerc);
            }

            // The recovery timer is created on every call whenever the label is assigned, whatever
            // the value of isMerc.
            if (this._mercRecovery != null)
            {
                this._guiTimer.instance.createUpdateTimer(GUITimerSettings.fromDuration(this._mercRecovery, tomreRecover));
            }
        }

        public void showGear(int level, GearStatus status, bool isHire = false)
        {
            // The level is zero-based for display: level 0 shows "I" and level 2 shows "III".
            this._gear.TextInfo.text = (level + 1).ToRoman();
            this._gear.ParentPanel.SetActive(true);
            // The gear icon appears only on a collection card that is not for hire and whose gear
            // is not Locked. CraftableNow gear gets the craft colour and every other status gets
            // the equip colour.
            if (!isHire)
            {
                if (status == GearStatus.Locked)
                {
                    this._gearImage.gameObject.SetActive(false);
                }
                else if (this.isCollectionCard)
                {
                    this._gearImage.sprite = ((status != GearStatus.Equipped) ? this._gearSprites[0] : this._gearSprites[1]);
                    this._gearImage.color = ((status != GearStatus.CraftableNow) ? GearItem.EquipColor : GearItem.CraftColor);
                    this._gearImage.gameObject.SetActive(true);
                }
                else
                {
                    this._gearImage.gameObject.SetActive(false);
                }
            }
            else
            {
                this._gearImage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Gem j goes to slot Length-1-j, so with 3 slots, gems 0 and 1 land in slots 2 and 1. Slot
        /// 0 is kept for the first book. The gem count must stay below the slot count, or the gems
        /// reach the book slot or a negative index.
        /// </summary>
        public void showSpecialGear(List<GearWrapper> gems, List<GearWrapper> books, bool isEnemyCard = false, bool isHire = false)
        {
            bool craftableBefore = false;
            int gemsShown = 0;
            int booksShown = 0;
            if (this._geamBook != null)
            {
                this._geamBook.gameObject.SetActive(true);
                for (int i = 0; i < this._specialGear.Length; i++)
                {
                    this._specialGear[i].gameObject.SetActive(false);
                }

                if (gems != null)
                {
                    for (int j = 0; j < gems.Count; j++)
                    {
                        int slot = this._specialGear.Length - j - 1;
                        if (gems[j].status == GearStatus.Equipped)
                        {
                            this._specialGear[slot].update(gems[j], false, false);
                            gemsShown++;
                        }
                        else if (this.isCollectionCard)
                        {
                            GearWrapper gearWrapper = gems.FirstOrDefault((GearWrapper x) => x.status != GearStatus.Equipped);
                            if (gearWrapper != null)
                            {
                                this._specialGear[slot].update(gearWrapper, false, false);
                                gemsShown++;
                            }

                            // Once an earlier gem is craftable or obtained, later unequipped slots
                            // are dimmed, so only the first available gem keeps the craft
                            // highlight. For example, with gems [CraftableNow, CraftableNow] the
                            // second gem's slot is dimmed.
                            if (craftableBefore)
                            {
                                this._specialGear[slot].inActiveCraftable();
                            }

                            craftableBefore = (gems[j].status == GearStatus.CraftableNow || gems[j].status == GearStatus.Obtained || craftableBefore);
                        }
                    }
                }

                if (books != null)
                {
                    GearWrapper book = books.FirstOrDefault<GearWrapper>();
                    if (book != null)
                    {
                        // The book is shown when it is equipped, or always on a collection card.
                        if (book.status == GearStatus.Equipped || this.isCollectionCard)
                        {
                            this._specialGear[0].update(book, false, false);
                            booksShown++;
                        }
                    }
                }
            }

            // The counts stay at 0 when the gem-and-book container is missing. With no gem or book
            // shown, the ribbon hides and the gear icon turns black; otherwise the ribbon shows
            // and the icon is white. Both cases keep alpha at 0.3.
            if (gemsShown == 0 && booksShown == 0)
            {
                this._gearBackRibbon.gameObject.SetActive(false);
                this._gear.ImageInfo.color = Color.black;
                this._gear.ImageInfo.color = this._gear.ImageInfo.color.alphaTo(0.3f);
            }
            else
            {
                this._gearBackRibbon.gameObject.SetActive(true);
                this._gear.ImageInfo.color = Color.white;
                this._gear.ImageInfo.color = this._gear.ImageInfo.color.alphaTo(0.3f);
            }

            // Enemy cards, hire cards and non-collection cards drop the craft highlight on every
            // slot.
            if (isEnemyCard || isHire || !this.isCollectionCard)
            {
                for (int j = 0; j < this._specialGear.Length; j++)
                {
                    this._specialGear[j].inActiveCraftable();
                }
            }
        }

        /// <summary>
        /// Always hides the gem-and-book container; showSpecialGear turns it back on.
        /// </summary>
        public void toggleGear(bool active)
        {
            this._gear.ParentPanel.SetActive(active);
            if (this._geamBook != null)
            {
                this._geamBook.SetActive(false);
            }
        }

        public void toggleAllStats(bool active)
        {
            this.toggleGear(active);
            this._weight.ParentPanel.SetActive(active);
            this._rarity.ParentPanel.SetActive(active);
            this._levelText.transform.parent.gameObject.SetActive(active);
            // Uses the first star's parent as the star row, so at least one enhancement image is
            // required.
            this._enhancementImages[0].transform.parent.gameObject.SetActive(active);
        }

        public void setEnhancementRarity(GOHeroRarity rarity)
        {
            for (int i = 0; i < this._enhancementImages.Length; i++)
            {
                this._enhancementImages[i].sprite = this._enhanceSprites[(int)rarity];
            }
        }

        /// <summary>
        /// For example, an enhanceLevel of 2 with 5 images shows the first two and hides the rest.
        /// Sprites are changed only when the level is above 0.
        /// </summary>
        public void setEnhancement(int enhanceLevel, GOHeroRarity rarity)
        {
            for (int i = 0; i < this._enhancementImages.Length; i++)
            {
                this._enhancementImages[i].gameObject.SetActive(i < enhanceLevel);
                if (enhanceLevel > 0)
                {
                    this._enhancementImages[i].sprite = this._enhanceSprites[(int)rarity];
                }
            }
        }

        /// <summary>
        /// enhanceLevel is 1-based: a value of 1 turns on the first star, and 0 would index out of
        /// range.
        /// </summary>
        public void setEnhancementStarOn(int enhanceLevel)
        {
            this._enhancementImages[enhanceLevel - 1].gameObject.SetActive(true);
        }

        /// <summary>
        /// The lookup result is dereferenced, so bagSettings must hold an entry for the faction.
        /// </summary>
        public void setCustomGearVisual(GOHeroFaction faction)
        {
            BagFactionSetting bagFactionSetting = GUIConstant.HeroPortraitSettings.bagSettings.FirstOrDefault((BagFactionSetting x) => x.faction == faction);
            this._gearBackImage.sprite = this._resourceManager.instance.getBundledSprite("Shop", bagFactionSetting.bagName);
            this._gearBackImage.gameObject.SetActive(true);
        }

        /// <summary>
        /// setMaterial runs first, so the portrait material exists before anything else uses it.
        /// </summary>
        public void setRarity(GOHeroRarity rarity)
        {
            this.setMaterial(rarity);
            RarityColors rarityColors = GUIConstant.settings.rarityColors(rarity);
            // The ribbon copy is made once from the shared ribbonBack material, and later calls
            // only recolour it.
            if (this._ribbonMaterial == null)
            {
                this._ribbonBack.material = GUIConstant.Materials.ribbonBack;
                this._ribbonBack.materialSingleCopy(ref this._ribbonMaterial);
            }

            // The shader's shield and encounter colour slots carry the rarity's bar fill colour
            // and level border colour.
            this._ribbonMaterial.SetColor(ShaderCachedProperties._ShieldColor, rarityColors.experienceBarFillColor);
            this._ribbonMaterial.SetColor(ShaderCachedProperties._EncounterColor, rarityColors.levelBorder);
            ILocalization localization = TheGame.ioc.getClass<ILocalization>(false);
            this._rarity.TextMeshProInfo.text = localization.localizedOrKey(LocPath.Hero.Rarity(rarity.ToString()));
            Image imageInfo = this._rarity.ImageInfo;
            // The rarity and weight backgrounds share the rarity back colour at 0.6 alpha.
            Color color = rarityColors.rarityBackColor.alphaTo(0.6f);
            this._weight.ImageInfo.color = color;
            imageInfo.color = color;
        }

        public void setWeight(double heroWeight)
        {
            this._weight.TextInfo.text = Utils.roundDouble(heroWeight).formatNumber(true);
        }

        /// <summary>
        /// Looks up the card settings whose size matches, so cards must define every size used. The
        /// panel is inset by panelOffset on the left, right and bottom, while its top offset is
        /// kept.
        /// </summary>
        public void resizeCard(HeroPortraitSize portraitSize)
        {
            this.curPortraitSize = portraitSize;
            MainCardSettings mainCardSettings = GUIConstant.HeroPortraitSettings.cards.FirstOrDefault((MainCardSettings x) => x.size == portraitSize);
            this._panelRect.offsetMin = new Vector2(mainCardSettings.panelOffset, mainCardSettings.panelOffset);
            this._panelRect.offsetMax = new Vector2(-1f * mainCardSettings.panelOffset, this._panelRect.offsetMax.y);
            if (this._portraitRect != null)
            {
                this._portraitRect.sizeDelta = mainCardSettings.cardSize;
            }

            this._lvlRect.sizeDelta = mainCardSettings.lvl;
            this._levelText.fontSize = mainCardSettings.lvlTextSize;
            this._levelText.rectTransform.offsetMin = mainCardSettings.lvlTextAnchorLeftBottom;
            this._levelText.rectTransform.offsetMax = -1f * mainCardSettings.lvlTextAnchorRightTop;
            // For the gear panel, the footer and the special-gear box, only the height comes from
            // the settings. The footer's width is copied from the gear panel.
            this._gearPanelRect.sizeDelta = new Vector2(this._gearPanelRect.sizeDelta.x, mainCardSettings.gear.y);
            this._footerRect.sizeDelta = new Vector2(this._gearPanelRect.sizeDelta.x, mainCardSettings.footer.y);
            this._weight.TextInfo.fontSize = mainCardSettings.textSize;
            this._rarity.TextMeshProInfo.fontSize = mainCardSettings.textSize;
            this._specialGearMainRect.sizeDelta = new Vector2(this._specialGearMainRect.sizeDelta.x, mainCardSettings.gearBox.y);
            // Each slot rect gets its width from gearBox.x and keeps its own height.
            foreach (RectTransform rectTransform in this._specialGearRect)
            {
                rectTransform.sizeDelta = new Vector2(mainCardSettings.gearBox.x, rectTransform.sizeDelta.y);
            }

            this._gearBackRibbon.sizeDelta = new Vector2(mainCardSettings.gearRibbonWeight, this._gearBackRibbon.sizeDelta.y);
        }

        /// <summary>
        /// Turning the weight panel off and on makes Unity run its children's disable and enable
        /// handlers again.
        /// </summary>
        public void reInitWeight()
        {
            this._weight.ParentPanel.gameObject.SetActive(false);
            this._weight.ParentPanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// Clears the portrait material, so the next setRarity builds a fresh copy.
        /// </summary>
        public void removeMaterial()
        {
            this.clearPortraitMaterial();
            base.image.material = null;
        }

        public void showSquad(int squadNum)
        {
            this._squadName.gameObject.SetActive(true);
            // squadNum is passed as the format argument of the localized text.
            this._squadName.text = string.Format(TheGame.ioc.getClass<ILocalization>(false).localizedOrKey("dialog/prepare/boss/crew_stage"), squadNum);
        }

        /// <summary>
        /// Like clearRibbonMaterial, it destroys only a clone or instance and then nulls the field.
        /// </summary>
        public void clearPortraitMaterial()
        {
            if (this._portraitMaterial.checkMaterialIsCloneOrInstance())
            {
                UnityEngine.Object.DestroyImmediate(this._portraitMaterial, true);
                this._portraitMaterial = null;
            }
        }

        private void setMaterial(GOHeroRarity rarity)
        {
            // The epic material is used only for epic rarity when disableEpic is false.
            bool isEpic = rarity == GOHeroRarity.epic && !this.disableEpic;
            MaterialRandomizer randomizer = base.image.GetComponent<MaterialRandomizer>();
            bool enabled = randomizer.enabled;
            // The randomizer's enabled flag records which material kind is currently in use. A new
            // copy is made when there is none or when the epic state differs from that flag.
            if (this._portraitMaterial == null || enabled != isEpic)
            {
                base.image.material = ((!isEpic) ? GUIConstant.Materials.portrait : GUIConstant.Materials.portraitEpic);
                // Nulling the field first makes materialSingleCopy create a new copy of the newly
                // assigned material.
                this._portraitMaterial = null;
                base.image.materialSingleCopy(ref this._portraitMaterial);
            }

            if (isEpic)
            {
                Texture texture = (!this._portraitMaterial.HasProperty(ShaderCachedProperties._MaskTex)) ? null : this._portraitMaterial.GetTexture(ShaderCachedProperties._MaskTex);
                string maskName = (!(texture == null)) ? texture.name : null;
                string highlightName = base.image.sprite.name + "_highlight";
                // The highlight mask "<sprite name>_highlight" is loaded only when the current
                // mask has a different name, so repeat calls with the same sprite skip the load.
                if (maskName != highlightName)
                {
                    string path = GUIConstant.spritePathBundles(new string[]
                    {
                        this.spritesFolder,
                        highlightName
                    });
                    Texture resource = this._resourceManager.instance.getResource<Texture>(path);
                    this._portraitMaterial.SetTexture(ShaderCachedProperties._MaskTex, resource);
                }
            }

            // Set last, so that the next call compares against the state just applied.
            randomizer.enabled = isEpic;
        }

        private void changeHeroToSaved()
        {
            // Nothing is queued, so the card keeps its current hero.
            if (this.heroTo == null)
            {
                return;
            }

            object obj = this.heroTo;
            // Cleared before initialization, so the queued hero is applied only once.
            this.heroTo = null;
            PlayerHero playerHero = this.hero as PlayerHero;
            PlayerHero playerHero2 = obj as PlayerHero;
            // A stamina update is flagged only when both heroes are PlayerHero, the current one is
            // not in recovery, and their stamina values differ.
            if (playerHero != null && playerHero2 != null && playerHero.status != GOHeroStatus.recovery && playerHero.stamina != playerHero2.stamina)
            {
                this._runUpdateStamina = true;
            }

            this.initFromCast(obj, this.curPortraitSize);
            if (this.onHeroChanged != null)
            {
                this.onHeroChanged();
            }
        }

        /// <summary>
        /// This and the next two handlers only forward to their public actions when one is set.
        /// </summary>
        private void starFinished()
        {
            if (this.onStarAnimationFinished != null)
            {
                this.onStarAnimationFinished();
            }
        }

        private void arrowFinished()
        {
            if (this.onArrowAnimationFinished != null)
            {
                this.onArrowAnimationFinished();
            }
        }

        private void powerUpBuyFinished()
        {
            if (this.onPowerUpBuyFinished != null)
            {
                this.onPowerUpBuyFinished();
            }
        }

        /// <summary>
        /// Fires staminaFinished at most once for each stamina change flagged by changeHeroToSaved.
        /// </summary>
        public void checkRunUpdateStamina()
        {
            if (this._runUpdateStamina)
            {
                this._runUpdateStamina = false;
                this.staminaFinished();
            }
        }

        public void staminaFinished()
        {
            if (this.onStaminaAnimationFinished != null)
            {
                this.onStaminaAnimationFinished();
            }
        }

        /// <summary>
        /// Matched against MainCardSettings.size in resizeCard.
        /// </summary>
        public enum HeroPortraitSize
        {
            Small,
            Medium,
            Large
        }
    }
}
