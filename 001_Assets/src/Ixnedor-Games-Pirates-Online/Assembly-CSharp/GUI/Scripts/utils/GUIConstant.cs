/*
 * Central GUI lookup table holding sort values, resource paths, colors, scale tables, and sprite
 * and material accessors. Several static fields load resources in their initializers, so the first
 * use of any member loads the faction, currency and button sprite sheets and the GUISettings
 * asset. Settings assets and materials are loaded lazily and cached in private fields, while
 * currency, decor, avatar and frame sprites are looked up again on each call. Colors read from
 * settings are struct copies taken once at type initialization, so changes to the settings asset
 * after that do not reach them.
 */
using System.Collections.Generic;
using UnityEngine;
using Platform.Storage;
using UnityEngine.UI;
using Data.GameObjects;
using Game.ShipsBattle;
using Common;

namespace GameGUI
{
    public static class GUIConstant
    {
        /// <summary>
        /// Values rise from RegionCanvas at 20 to MessageBoxWindow at 100, so ordering by value
        /// puts Tooltip (60) between TutorialArrow (50) and BlockingObjects (70).
        /// </summary>
        public enum Sorting
        {
            RegionCanvas = 20,
            GlobalCanvas = 30,
            CurrencyDiff = 35,
            TutorialArrow = 50,
            Tooltip = 60,
            BlockingObjects = 70,
            SplashScreen = 90,
            MessageBoxWindow = 100,
        }

        // индекс в HeadersColors
        public enum HeaderType
        {
            /// <summary>
            /// Window = 1 selects the second entry of HeadersColors.
            /// </summary>
            Window = 1,
        }

        /// <summary>
        /// BundlesSpritesPath roots spritePathBundles; ResourcesSpritesPath roots
        /// spritePathResources and the sprite sheets loaded below.
        /// </summary>
        public const string BundlesSpritesPath = "Sprites";
        public const string ResourcesSpritesPath = "GUI/Sprites";
        public const string ButtonPrefabPath = "GUI/Button";
        public const string ButtonPricePrefabPath = "GUI/ButtonPrice";
        public const string DefaultAvatarName = "ava_default_1";

        /// <summary>
        /// These three start null and are filled on first access through their properties.
        /// _settings is declared before the color fields, so its null initializer runs before those
        /// fields call settings.
        /// </summary>
        private static GUISettings _settings = null;
        private static TechTreeSettings _techTreeSettings = null;
        private static HeroPortraitSettings _heroPortraitSettings = null;

        /// <summary>
        /// Hex strings indexed by the integer value of a faction enum in factionColor; six entries
        /// cover values 0 to 5.
        /// </summary>
        public static readonly string[] FactionColors = {"c0885a","9ba134","dc553f","ffae06","98969a","90a0cd"};
        /// <summary>
        /// Resolved through TheGame.ioc at type initialization, so the resource manager is
        /// requested from the container the moment GUIConstant is first touched.
        /// </summary>
        public static readonly Sprite[] _FactionSprites =
            TheGame.ioc.getClass<Platform.IResourceManager>(false).getResourceAll<Sprite>(ResourcesSpritesPath + "/card_faction_m");
        /// <summary>
        /// Whole sprite sheets are loaded once. The currency properties search _Currencies by
        /// sprite name, and the button properties index _ButtonSprites by position.
        /// </summary>
        private static readonly Sprite[] _Currencies = Resources.LoadAll<Sprite>(ResourcesSpritesPath + "/player_icons");
        private static readonly Sprite[] _ButtonSprites = Resources.LoadAll<Sprite>(ResourcesSpritesPath + "/standard_buttons");
        

        #region Colors
        //button colors
        public static readonly Color ColorInfo = settings.primaryColors.info;
        /// <summary>
        /// Together with ColorInfo, these copy settings.primaryColors once at type initialization;
        /// the first read runs the settings getter's load.
        /// </summary>
        public static readonly Color ColorAction = settings.primaryColors.action;
        public static readonly Color ColorActionExtra = settings.primaryColors.actionExtra;
        public static readonly Color ColorPaltry = settings.primaryColors.paltry;
        public static readonly Color ColorAttention = settings.primaryColors.attention;
        public static readonly Color ColorWarning = settings.primaryColors.warning;

        //generic colors
        public static readonly Color ColorMyReportRed = GUIUtils.hexToColor("FF1717FF");

        public static readonly Color ColorCooldown = settings.primaryColors.cooldown;
        public static readonly Color ColorFreeze = settings.primaryColors.freeze;
        public static readonly Color ColorInLove = settings.primaryColors.inlove;
        public static readonly Color ColorBlack = settings.primaryColors.freeze;
        /// <summary>
        /// Fixed colors parsed from hex literals by GUIUtils.hexToColor rather than taken from
        /// GUISettings; the literals appear both with and without a leading # and an alpha pair.
        /// </summary>
        public static readonly Color ColorBoss = GUIUtils.hexToColor("60418a");
        public static readonly Color ColorHardMode = GUIUtils.hexToColor("930f13");
        public static readonly Color DefendersTournamentInfo = GUIUtils.hexToColor("fca300");
        public static readonly Color DefendersShipsInfo = GUIUtils.hexToColor("2e5aab");
        public static readonly Color DefendersClanInfo = GUIUtils.hexToColor("770082");

        public static readonly Color ColorBuffPlayer = GUIUtils.hexToColor("34b000ff");
        public static readonly Color ColorBuffEnemy = GUIUtils.hexToColor("d00000ff");

        public static readonly Color ColorInfoAdditional = GUIUtils.hexToColor("53DAFFFF");
        public static readonly Color ColorActionAdditional = GUIUtils.hexToColor("53FF0CFF");
        public static readonly Color ColorWarningAdditional = GUIUtils.hexToColor("FF1C1CFF");
        public static readonly Color ColorGreenAdditionamTextProgress = GUIUtils.hexToColor("FFA62EFF");
        public static readonly Color ColorTitleInLove = GUIUtils.hexToColor("#711123");

        public static readonly int TopTitlePadding = 10;
        #endregion

        /// <summary>
        /// Three entries, so an index outside 0 to 2 throws IndexOutOfRangeException.
        /// </summary>
        public static readonly Color[] DifficultyColors = {
            GUIUtils.hexToColor("#ade32b"),
            GUIUtils.hexToColor("#ffffff"),
            GUIUtils.hexToColor("#D00000FF")
        };
        /// <summary>
        /// Four entries indexed by HeaderType values.
        /// </summary>
        public static readonly Color[] HeadersColors = {
            GUIUtils.hexToColor("#200023"),
            GUIUtils.hexToColor("#001424"),
            GUIUtils.hexToColor("#1e0700"),
            GUIUtils.hexToColor("#160a30")
        };

        /// <summary>
        /// Scale factors keyed by booster name. Reading a name not listed through the indexer
        /// throws KeyNotFoundException, while TryGetValue returns false.
        /// </summary>
        public static readonly Dictionary<string, float> BoosterScale = new Dictionary<string, float>
        {
            { "gold", 1.3f },
            { "premium_big", 1.5f },
            { "premium", 1f },
            { "booster_01",1.6f },
            { "booster_02", 1.5f },
            { "booster_03", 1.4f },
            { "booster_04", 1.4f },
            { "booster_05", 1.3f },
            { "gears", 0.9f },
            { "books_and_gems", 0.6f },
            { "avatar_booster_01", 0.6f }
        };

        /// <summary>
        /// Scale per portrait size, with Large at 1 and the smaller sizes shrinking to 0.8 and
        /// 0.75.
        /// </summary>
        public static readonly Dictionary<HeroPortrait.HeroPortraitSize, float> HeroPortraitScale = new Dictionary<HeroPortrait.HeroPortraitSize, float>
        {
            { HeroPortrait.HeroPortraitSize.Small, 0.75f },
            { HeroPortrait.HeroPortraitSize.Medium, 0.8f },
            { HeroPortrait.HeroPortraitSize.Large, 1f }
        };

        public static readonly Color CheckedElement = GUIUtils.hexToColor("35991AFF");
        public static readonly Color UnCheckedFlag = GUIUtils.hexToColor("b7b7b7");
        public static readonly Color BoosterTitleSpecial = GUIUtils.hexToColor("ffd87b");

        #region Currencies
        public static Sprite SpriteGold
        {
            // Each call searches the whole currency sheet for the exact sprite name, and nothing
            // is cached between calls.
            get { return _Currencies.find(x => x.name == "currency_gold"); }
        }
        public static Sprite SpritePremium
        {
            get { return _Currencies.find(x => x.name == "currency_premium"); }
        }
        public static Sprite SpriteVip
        {
            // Unlike its neighbours this picks by position 4, so it depends on the order in which
            // LoadAll returns the sheet's sprites.
            get { return _Currencies[4]; }
        }
        public static Sprite SpritePlayerExp
        {
            get { return _Currencies.find(x => x.name == "player_exp"); }
        }
        public static Sprite SpriteBattlePoints
        {
            get { return _Currencies.find(x => x.name == "battle_points"); }
        }
        public static Sprite SpriteAutoBattlePoints
        {
            get { return _Currencies.find(x => x.name == "autobattle_points"); }
        }
        public static Sprite SpriteClanPoints
        {
            get { return _Currencies.find(x => x.name == "currency_clanpoints"); }
        }
        public static Sprite SpriteClanRating
        {
            get { return _Currencies.find(x => x.name == "rating_clan"); }
        }
        public static Sprite SpriteTechPoints
        {
            get { return _Currencies.find(x => x.name == "tech_points"); }
        }
        public static Sprite SpriteTurnsCount
        {
            get { return _Currencies.find(x => x.name == "turns_count"); }
        }
        #endregion

        #region standard buttons
        /// <summary>
        /// Button sprites are chosen by position in the standard_buttons sheet: 0 action, 2 info, 3
        /// locked, 4 recharge, 5 warning.
        /// </summary>
        public static Sprite ButtonLocked
        {
            get { return _ButtonSprites[3]; }
        }
        public static Sprite ButtonRecharge
        {
            get { return _ButtonSprites[4]; }
        }
        public static Sprite ButtonWarning
        {
            get { return _ButtonSprites[5]; }
        }
        public static Sprite ButtonInfo
        {
            get { return _ButtonSprites[2]; }
        }
        public static Sprite ButtonAction
        {
            get { return _ButtonSprites[0]; }
        }
        #endregion

        /// <summary>
        /// The enum's integer value is the index into FactionColors, and the hex string is parsed
        /// again on every call; both faction enums share the same table.
        /// </summary>
        public static Color factionColor(this GOHeroFactionWithRandom faction)
        {
            return GUIUtils.hexToColor(GUIConstant.FactionColors[(int)faction]);
        }
        public static Color factionColor(this GOHeroFaction faction)
        {
            return GUIUtils.hexToColor(GUIConstant.FactionColors[(int)faction]);
        }
        /// <summary>
        /// Appends each part to BundlesSpritesPath in order through FileUtility.appendToPath. With
        /// no arguments the result is just "Sprites", and ("icons", "gold") joins "Sprites" with
        /// "icons" and then "gold".
        /// </summary>
        public static string spritePathBundles(params string[] pathParts)
        {
            string result = GUIConstant.BundlesSpritesPath;
            foreach (var part in pathParts)
            {
                result = FileUtility.appendToPath(result, part);
            }
            return result;
        }

        /// <summary>
        /// Works like spritePathBundles but is rooted at ResourcesSpritesPath.
        /// </summary>
        public static string spritePathResources(params string[] pathParts)
        {
            string result = GUIConstant.ResourcesSpritesPath;
            foreach (var part in pathParts)
            {
                result = FileUtility.appendToPath(result, part);
            }
            return result;
        }

        public static GUISettings settings
        {
            get
            {
                // Unity's overloaded null check also catches an unloaded asset, and a failed
                // Resources.Load leaves the field null, so the load is retried on the next access.
                if (_settings == null)
                {
                    _settings = Resources.Load<GUISettings>("Settings/GUISettings");
                }
                return _settings;
            }
        }

        public static TechTreeSettings TechTreeSettings
        {
            get
            {
                // Uses the same lazy load-and-cache steps as settings, for the
                // Settings/TechTreeSettings resource.
                if (_techTreeSettings == null)
                {
                    _techTreeSettings = Resources.Load<TechTreeSettings>("Settings/TechTreeSettings");
                }
                return _techTreeSettings;
            }
        }

        public static HeroPortraitSettings HeroPortraitSettings
        {
            get
            {
                if (_heroPortraitSettings == null)
                {
                    _heroPortraitSettings = Resources.Load<HeroPortraitSettings>("Settings/HeroPortraitSettings");
                }
                return _heroPortraitSettings;
            }
        }

        /// <summary>
        /// Converts a percentage change into seconds, clamped. With percentPerSecond 50, minimum
        /// 0.3 and maximum 2, a change of 20 gives 0.4, 200 gives 4 clamped to 2, and 5 gives 0.1
        /// raised to 0.3.
        /// </summary>
        public static float animationDuration(this float changePercent)
        {
            var parameters = settings.animation.durationParameters;
            return Mathf.Clamp(changePercent / parameters.percentPerSecond,
                               parameters.minimumChangeSeconds,
                               parameters.maximumChangeSeconds);
        }

        #region Button colors
        /// <summary>
        /// Background defaults pass Color.black with alpha 0 for normal and Color.white with alpha
        /// 0.5 for pressed through GUIUtils.alphaTo.
        /// </summary>
        public static ColorBlock colorBlockBackground(float normalAlpha = 0f, float pressedAlpha = 0.5f)
        {
            return colorBlock(GUIUtils.alphaTo(Color.black, normalAlpha), GUIUtils.alphaTo(Color.white, pressedAlpha));
        }

        /// <summary>
        /// Content defaults reverse the pair, using white at full alpha normally and black at 0.5
        /// when pressed.
        /// </summary>
        public static ColorBlock colorBlockContent(float normalAlpha = 1f, float pressedAlpha = 0.5f)
        {
            return colorBlock(GUIUtils.alphaTo(Color.white, normalAlpha), GUIUtils.alphaTo(Color.black, pressedAlpha));
        }

        /// <summary>
        /// Normal, highlighted and disabled share one color, so among the color states only
        /// pressing changes the look; transitions fade over 0.1 seconds with multiplier 1.
        /// </summary>
        private static ColorBlock colorBlock(Color normal, Color pressed)
        {
            return new ColorBlock
            {
                colorMultiplier = 1f,
                fadeDuration = 0.1f,
                disabledColor = normal,
                highlightedColor = normal,
                normalColor = normal,
                pressedColor = pressed
            };
        }
        #endregion

        #region Avatar & decor
        public static Sprite getAvatar(string avatarName)
        {
            // Resources.Load returns null when the avatars folder holds no sprite by that name.
            return Resources.Load<Sprite>(string.Format("GUI/Sprites/avatars/{0}", avatarName));
        }

        /// <summary>
        /// Indices 0, 1 and 2 map to purple, gold and silver decor, and every other index,
        /// negatives included, falls back to top_user_base. The whole decor sheet is loaded on each
        /// call and searched by name.
        /// </summary>
        public static Sprite getAvatarDecor(int index)
        {
            string spriteName = string.Empty;
            switch (index)
            {
                case 0: spriteName = "top_user_purple"; break;
                case 1: spriteName = "top_user_gold"; break;
                case 2: spriteName = "top_user_silver"; break;
                default: spriteName = "top_user_base"; break;
            }
            var sprites = Resources.LoadAll<Sprite>("GUI/Sprites/clans_players_top-decor");
            var sprite = sprites.find(x => x.name == spriteName);
            return sprite;
        }

        /// <summary>
        /// Uses the same index mapping as getAvatarDecor with the top_clan_ prefix, from the same
        /// sheet.
        /// </summary>
        public static Sprite getClanDecor(int index)
        {
            string spriteName = string.Empty;
            switch (index)
            {
                case 0: spriteName = "top_clan_purple"; break;
                case 1: spriteName = "top_clan_gold"; break;
                case 2: spriteName = "top_clan_silver"; break;
                default: spriteName = "top_clan_base"; break;
            }
            var sprites = Resources.LoadAll<Sprite>("GUI/Sprites/clans_players_top-decor");
            var sprite = sprites.find(x => x.name == spriteName);
            return sprite;
        }
        #endregion

        #region Inventory
        /// <summary>
        /// Builds the frame name from tear and an optional suffix. ("rare", null) and ("rare", "")
        /// both look up frame_rare, while ("rare", "gold") looks up frame_rare_gold in the
        /// inventory_frames sheet.
        /// </summary>
        public static Sprite getInventoryFrameSprite(string tear, string modification = null)
        {
            string frameName;
            var frames = Resources.LoadAll<Sprite>("GUI/Sprites/inventory_frames");
            if (string.IsNullOrEmpty(modification))
            {
                frameName = string.Format("frame_{0}", tear);
            }
            else
            {
                frameName = string.Format("frame_{0}_{1}", tear, modification);
            }
            return frames.find(e => e.name == frameName);
        }
        #endregion

        #region Materials
        /// <summary>
        /// Each getter loads its material from resources only while the cached field still compares
        /// null, following the settings pattern.
        /// </summary>
        public static class Materials
        {
            private const string MaterialsFolder = "GUI/Materials/";

            private static Material _desaturated;
            private static Material _grayscale;
            private static Material _portrait;
            private static Material _portraitEpic;
            private static Material _ribbonBack;
            private static Material _gradient;
            private static Material _gradientText;
            private static Material _TMProOutlineEpic;
            private static Material _TMProOutlineEpicThin;
            public static Material desaturated {
                get
                {
                    if (_desaturated == null)
                    {
                        _desaturated = Resources.Load<Material>(MaterialsFolder+"Pirates_UI_Desaturated");
                    }
                    return _desaturated;
                }
            }

            public static Material grayscale {
                get
                {
                    if (_grayscale == null)
                    {
                        _grayscale = Resources.Load<Material>(MaterialsFolder + "Pirates_UI_Grayscale");
                    }
                    return _grayscale;
                }
            }
            public static Material portrait {
                get
                {
                    if (_portrait == null)
                    {
                        _portrait = Resources.Load<Material>(MaterialsFolder + "Pirates_UI_HeroPortrait");
                    }
                    return _portrait;
                }
            }

            public static Material portraitEpic
            {
                get
                {
                    if (_portraitEpic == null)
                    {
                        _portraitEpic = Resources.Load<Material>(MaterialsFolder + "Pirates_UI_EpicHeroPortrait");
                    }
                    return _portraitEpic;
                }
            }
            public static Material ribbonBack
            {
                get
                {
                    if (_ribbonBack == null)
                    {
                        _ribbonBack = Resources.Load<Material>(MaterialsFolder + "Pirates_UI_Label");
                    }
                    return _ribbonBack;
                }
            }
            public static Material gradient
            {
                get
                {
                    if (_gradient == null)
                    {
                        _gradient = Resources.Load<Material>(MaterialsFolder + "Pirates_UI_Gradient");
                    }
                    return _gradient;
                }
            }
            public static Material gradientText
            {
                get
                {
                    if (_gradientText == null)
                    {
                        _gradientText = Resources.Load<Material>(MaterialsFolder + "Pirates_UI_Gradient_Color");
                    }
                    return _gradientText;
                }
            }

            /// <summary>
            /// Also forms the TextMesh Pro material resource names. For example, TMProOutlineEpic
            /// loads "Fonts &amp; Materials/PN-Condensed-Semibold SDF - Outline Epic".
            /// </summary>
            public static readonly string TMProDefaultFont = "PN-Condensed-Semibold SDF";

            public static Material TMProOutlineEpic
            {
                get
                {
                    if (_TMProOutlineEpic == null)
                    {
                        _TMProOutlineEpic = Resources.Load<Material>("Fonts & Materials/" + TMProDefaultFont + " - Outline Epic");
                    }
                    return _TMProOutlineEpic;
                }
            }
            public static Material TMProOutlineEpicThin
            {
                get
                {
                    if (_TMProOutlineEpicThin == null)
                    {
                        // Differs from TMProOutlineEpic only in the " - Outline Epic Thin" suffix
                        // of the resource name.
                        _TMProOutlineEpicThin = Resources.Load<Material>("Fonts & Materials/" + TMProDefaultFont + " - Outline Epic Thin");
                    }
                    return _TMProOutlineEpicThin;
                }
            }
            
            
        }

        #endregion
    }
}
