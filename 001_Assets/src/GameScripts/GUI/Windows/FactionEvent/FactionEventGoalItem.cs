/*
 * Shows one faction event goal row. init runs once to set the localized text, reward panel and
 * progress range. setValues then refreshes the lock, progress and claimed state on each update.
 * The text template is formatted with the hero name coloured by rarity, the event faction, and the
 * target faction when the hero has a faction_crit ability; both faction names are coloured.
 */
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using StringInject;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.FactionEvent
{
    public class FactionEventGoalItem : GUIView
    {
        [SerializeField]
        private Image _background;
        [SerializeField]
        private Image _lockIcon;
        [SerializeField]
        private TMPro.TextMeshProUGUI _text;
        [SerializeField]
        private Slider _progress;
        [SerializeField]
        private TMPro.TextMeshProUGUI _progressText;
        [SerializeField]
        private RewardPanel _rewardPanel;
        [SerializeField]
        private Image _doneIcon;

        /// <summary>
        /// Kept so setValues can print progress as "value/goal".
        /// </summary>
        private int _goal;

        private readonly LazyInjection<IHeroesLibrary> heroesLibrary = new LazyInjection<IHeroesLibrary>();

        public void init(string name, int goal, RecompenseHelper reward, GOHeroFaction faction, string heroID)
        {
            gameObject.name = name;
            string heroName = localization.localized(Data.LocPath.Hero.Name(heroID));
            string factionName = "";
            if (!string.IsNullOrEmpty(heroID))
            {
                var hero = heroesLibrary.instance.heroById(heroID);
                if (hero != null)
                {
                    // Epic heroes are wrapped in <epic> tags instead of getting a colour; other
                    // heroes take the text colour of their rarity.
                    if (hero.rarity == GOHeroRarity.epic)
                    {
                        heroName = string.Format("{0}{1}{2}", "<epic>", heroName, "</epic>");
                    }
                    else
                    {
                        heroName = GUIUtils.colorize(heroName, GUIUtils.colorToHex(GUIConstant.settings.rarityColors(hero.rarity).textColor));
                    }
                }

                if (hero != null && hero.parameters.abilities.ContainsKey("faction_crit"))
                {
                    GOHeroFaction faction_crit = hero.parameters.abilities["faction_crit"].target_faction;
                    // FactionColors is indexed by the enum's integer value, so its order must
                    // follow GOHeroFaction.
                    factionName = GUIUtils.colorize(localization.localized(Data.LocPath.Hero.Faction(faction_crit)), GUIConstant.FactionColors[(int)faction_crit]);
                }
            }

            
            var color = GUIConstant.FactionColors[(int)faction];
            string factionInfo = GUIUtils.colorize(localization.localized(Data.LocPath.Hero.Faction(faction)), color);
            // name serves as both the object name and the localization key; the arguments go in as
            // hero name, event faction, then crit faction, which is empty when there is none.
            localization.translate(_text, name).format(heroName, factionInfo, factionName);
            GUIUtils.updateEpicCopy(_text, false);
            _goal = goal;
            _progress.minValue = 0;
            _progress.maxValue = goal;
            // Progress starts at 0 until the first setValues call supplies the real counter.
            _progress.value = 0;
            _rewardPanel.setRewards(BonusesHelper.addBonuses(reward, false));
        }

        /// <summary>
        /// A locked row hides the progress bar. Claiming swaps the reward panel for the done icon.
        /// The bar hides once value reaches the goal, and only unlocked unfinished rows get the
        /// highlight colour. Example: with goal 10, value 4 shows "4/10" with the bar and
        /// highlight, while value 10 hides the bar and keeps the default colour.
        /// </summary>
        public void setValues(bool isLock, int value, bool isClamed)
        {
            _lockIcon.gameObject.SetActive(isLock);
            _rewardPanel.gameObject.SetActive(!isClamed);
            _doneIcon.gameObject.SetActive(isClamed);
            _progressText.text = string.Format("{0}/{1}", value, _goal);
            _progress.value = value;
            _background.color = GUIConstant.settings.chatColors.ChatOtherUserColor;
            if (!isLock)
            {
                _progress.transform.parent.gameObject.SetActive(value < _progress.maxValue);

                if (value < _progress.maxValue)
                {
                    _background.color = GUIConstant.settings.chatColors.ChatOtherUserUnreadColor;
                }
            }
            else
            {
                _progress.transform.parent.gameObject.SetActive(false);
            }
        }
    }
}
