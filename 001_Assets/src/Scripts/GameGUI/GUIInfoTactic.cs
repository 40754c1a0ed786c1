/*
 * Fills a tactic info panel from a BattleTacticExtension: a localized name, a tactic icon, a
 * tooltip on the info button and the name, and parameter lines for damage, rage, crit chance,
 * vampirism and self-damage. Start tints parameters[0] as the positive slot and parameters[1] as
 * the warning slot. setTactic writes each present stat into a slot by its sign, so a later stat
 * overwrites an earlier one in the same slot. The per-level arrays are read at Level - 1, so Level
 * must be at least 1.
 */
using System;
using Data;
using Data.Battle;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameGUI
{
    public class GUIInfoTactic : MonoBehaviour
    {
        private const string NameInAnimation = "Info";

        public GameObject normalAttackInfo;
        public GameObject tacticInfo;
        public TacticIcon tacticIcon;
        public Text tacticName;
        [System.Serializable]
        public class TacticParamMeta
        {
            public Image back;
            public Text text;
        }
        public TacticParamMeta[] parameters;
        public GameObject selected;
        
        [SerializeField] private UnityEngine.UI.Button _infoButton;
        [SerializeField] private GUILocalized _localization;

        private LazyInjection<Game.Battle.IBattleParameters> _battleParameters = new LazyInjection<Game.Battle.IBattleParameters>();
        private readonly LazyInjection<IGUILoader> _guiLoader = new LazyInjection<IGUILoader>();
        
        private void Start()
        {
            // Both slot backgrounds get 60% alpha versions of the action and warning colors.
            parameters[0].back.color = GUIUtils.alphaTo(GUIConstant.ColorAction, 0.6f);
            parameters[1].back.color = GUIUtils.alphaTo(GUIConstant.ColorWarning, 0.6f);
        }

        public void setTactic(BattleTacticExtension tactic)
        {
            if (tacticName != null)
            {
                _localization.translate(tacticName, new object[] {tactic.TacticName, tactic.Level});
            }
            
            if (tactic.Tactic.DamageCoef != null)
            {
                // A coefficient of 0.25 gives 25, shown as "+ 25% …" in slot 0; -0.1 gives "– 10%
                // …" in slot 1.
                float val = tactic.Tactic.DamageCoef[tactic.Level - 1] * 100;
                setParameter(parameters[(val > 0) ? 0 : 1], "damage", sign(val), Mathf.Abs(val) + "%");
            }

            if (tactic.Tactic.AdditionalRageCoef != null)
            {
                float val = tactic.Tactic.AdditionalRageCoef[tactic.Level - 1];
                // A positive coefficient is scaled as is, and any other value gets 1 added first.
                // With attackRage 10, 0.2 gives 2, and -0.5 gives (−0.5+1)*10 = 5, which lands in
                // the positive slot.
                val = (val + (val > 0 ? 0 : 1)) * _battleParameters.instance.parameters.attackRage;
                // The int cast truncates, so 2.7 shows as 2.
                setParameter(parameters[(val > 0) ? 0 : 1], "rage", sign(val), Mathf.Abs((int)val).ToString());
            }

            if (tactic.Tactic.CritChanceMod != null)
            {
                float val = tactic.Tactic.CritChanceMod[tactic.Level - 1] * 100;
                setParameter(parameters[(val > 0) ? 0 : 1], "critchance", sign(val), Mathf.Abs(val) + "%");
            }
            
            if (tactic.Tactic.VampireCoef != null)
            {
                float val = tactic.Tactic.VampireCoef[tactic.Level - 1] * 100;
                // Vampirism always goes to the positive slot, whatever its sign.
                setParameter(parameters[0], "health", sign(val), Mathf.Abs(val) + "%");
            }

            if (tactic.Tactic.SelfDamagePercent != null)
            {
                // Multiplying by -100 makes 0.1 become -10, shown as "– 10%" in the warning slot.
                float val = tactic.Tactic.SelfDamagePercent[tactic.Level - 1] * -100;
                setParameter(parameters[1], "health", sign(val), Mathf.Abs(val) + "%");
            }
            
            if (tacticIcon != null)
            {
                tacticIcon.setIcon(tactic.TacticName, tactic.Level);
            }
            
            if (_infoButton != null)
            {
                createTooltip(tactic.TacticName);
            }
        }

        private string sign(float value)
        {
            // Zero counts as positive and gets "+"; the minus is an en dash.
            return value >= 0 ? "+" : "–";
        }

        public void hideAllInfo()
        {
            normalAttackInfo.SetActive(false);
            tacticInfo.SetActive(false);
            RectTransform thisRect = this.GetComponent<RectTransform>();
            // Collapses the panel's width to the icon's width once both info groups are hidden.
            thisRect.sizeDelta = new Vector2(tacticIcon.iconObject.rectTransform.sizeDelta.x, thisRect.sizeDelta.y);
        }

        public void setParameter(TacticParamMeta param, string paramName, string sign, string value)
        {
            // Produces "sign value label", with the label looked up under tactics/params.
            param.text.text = $"{sign} {value} {_localization.localized($"tactics/params/{paramName}")}";
        }

        private void createTooltip(string tacticId)
        {
            UnityAction createTooltip = () =>
            {
                // The tooltip is anchored on the tactic name and loaded under this panel's
                // transform.
                Tooltip.Settings settings = new Tooltip.Settings(tacticName.gameObject, "tactic_description", tacticId);
                Tooltip tooltip = _guiLoader.instance.loadPanel<Tooltip>(transform);
                tooltip.show(settings);
            };
                
            // Clearing listeners first means repeated setTactic calls leave one tooltip handler
            // per button; tacticName must also carry a Button component.
            _infoButton.onClick.RemoveAllListeners();
            _infoButton.onClick.AddListener(createTooltip);
            tacticName.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
            tacticName.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(createTooltip);
        }
    }
}
