/*
 * Turns a price button into a purchase gate. A click logs, checks the player's resources against
 * the inherited price, and then calls onClickedCheckSuccess. Otherwise it shows a warning for the
 * first missing resource and calls onClickedCheckFailed. The warning window is kept in
 * internalWarning, which is cleared on success. Enabling the object makes the button interactable
 * again.
 */
using System;
using Data;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using GameGUI.Windows;
using Platform;
using Server.Auxiliary;
using UnityEngine.UI;

namespace GameGUI
{
    public class PayElement : PriceElement
    {
        private const string LogTag = "PayElement";
        private readonly LazyInjection<ILog>          _log               = new LazyInjection<ILog>();
        private readonly LazyInjection<IGameModel>    _gameModel         = new LazyInjection<IGameModel>();
        private readonly LazyInjection<IRecompenseAccruer> _recompenseAccruer = new LazyInjection<IRecompenseAccruer>();

        private Text _buyText;
        private bool _buttonUninteractableOnBuy;
        public MessageBoxWindow internalWarning;

        public Button button
        {
            // Fetched with GetComponent on each access rather than cached, and may be null, which
            // each use checks.
            get { return GetComponent<Button>(); }
        }

        public Text buyText
        {
            get
            {
                if (_buyText == null)
                {
                    // Found by searching the children for one named Text, then cached.
                    _buyText = gameObject.findChildRecursive<Text>("Text");
                }

                return _buyText;
            }
        }

        public System.Action onClickedCheckSuccess { get; set; }
        public System.Action onClickedCheckFailed { get; set; }
        public System.Action onStoreChangeState { get; set; }
        
        protected override void Awake()
        {
            base.Awake();
            if (button != null)
            {
                button.onClick.AddListener(() =>
                                           {
                                               _log.instance.Log(LogTag, "btnClick");
                                               if (playerHasEnoughResources())
                                               {
                                                   _log.instance.Log(LogTag, "playerHasEnoughResources");
                                                   // Invoked without a null check, so a success handler
                                                   // must be assigned before clicks; the failure
                                                   // handler is optional.
                                                   onClickedCheckSuccess();
                                               }
                                               else
                                               {
                                                   if (onClickedCheckFailed != null)
                                                   {
                                                       onClickedCheckFailed();
                                                   }
                                               }
                                           });
            }
        }

        private void OnEnable()
        {
            // Re-enabling the element makes its button clickable again.
            refreshButton();
        }

        public void refreshButton()
        {
            if (button != null)
            {
                button.interactable = true;
            }
        }

        private bool playerHasEnoughResources()
        {
            // Branch order sets priority: only the first missing kind of resource, starting with
            // clan stash, gets a warning.
            if (playerCanPay)
            {
                // Affordability is not enough when a battle type is set, because the player also
                // needs effective heroes. Without them the method returns false with no warning
                // and internalWarning unchanged.
                if (battleType == null || _gameModel.instance.player.hasEffectiveHeroes(true))
                {
                    if (button != null && _buttonUninteractableOnBuy)
                    {
                        button.interactable = false;
                    }

                    internalWarning = null;
                    return true;
                }
            }
            else if (requiredClanStash > 0)
            {
                internalWarning = SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.NoStashPoints);
            }
            else if (required.gold > 0 && required.premium > 0)
            {
                // When both are needed, premium unaffordable on its own gives NoPremiumAndGold.
                // Otherwise gold unaffordable on its own gives NoGoldAndPremium, and if each alone
                // is affordable, the result is NoGoldOrPremium.
                internalWarning = SimpleWarningWindow.show(!_gameModel.instance.player.canPay(new RecompenseHelper { premium = required.premium })
                                                                ? SimpleWarningWindow.ResourceType.NoPremiumAndGold
                                                                : !_gameModel.instance.player.canPay(new RecompenseHelper { gold = required.gold })
                                                                    ? SimpleWarningWindow.ResourceType.NoGoldAndPremium
                                                                    : SimpleWarningWindow.ResourceType.NoGoldOrPremium
                );
            }
            else if (required.gold > 0)
            {
                internalWarning = SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.NoGold);
            }
            else if (required.premium > 0)
            {
                // This warning alone is given OK and Cancel buttons, both wired to
                // onStoreChangeState.
                internalWarning = SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.NoPremium, new MessageBoxWindow.Params { buttonType = MessageBoxWindow.ButtonsType.OkCancel, titleType = MessageBoxWindow.TitleType.error, okButtonLocale = null, descriptionLocale = null, onCancel = onStoreChangeState, onOK = onStoreChangeState });
            }
            
            else if (required.vip_points > 0)
            {
                internalWarning = SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.NoVIP);
            }
            else if (required.battle_points > 0)
            {
                internalWarning = SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.NoBattlePoints);
            }
            else if (required.autobattle_points > 0)
            {
                // Opens the autobattle purchase dialog instead of a warning, leaving
                // internalWarning as it was.
                AutobattleBuyHelper.showDialog();
            }
            else if (required.clan_points > 0)
            {
                internalWarning = SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.NoClanPoints);
            }
            else if (required.tech_points > 0)
            {
                internalWarning = SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.NoTechPoints);
            }
            else
            {
                // Reached when payment fails but no known resource is required, so the player sees
                // nothing.
                _log.instance.LogError(LogTag, "don't know what to do with this required resource");
            }
            
            return false;
        }
    }
}
