/*
 * Dialog showing a mercenary reward with Claim, Continue and Info buttons. Claim raises
 * onClaimClick and, when someone listens, swaps itself for Continue, which closes the dialog; Info
 * raises onInfoClick. The reward list comes from the reward setter and the picture from a resource
 * bundle.
 */
using System;
using Game.Auxiliary;
using Platform;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Mercenary
{
    public class MercRewardWindow : GUIDialog
    {
        #region FIELDS
        ///////////////////////////////////////////////////////////////_______ГИ-OБЪЕKTЫ_______\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\
        [SerializeField] private RewardPanel _rewardPanel;
        [SerializeField] private Button _claim;
        [SerializeField] private Button _continue;
        [SerializeField] private Button _info;
        [SerializeField] private Image _picture;
        
        public event Action onClaimClick;
        public event Action onInfoClick;
        private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
        private bool _claimClicked = false;

        #endregion
        
        #region Attribute
        /// <summary>
        /// Write-only; every assignment also updates the buttons, so exactly one of Claim and
        /// Continue is shown.
        /// </summary>
        public bool claimClicked
        {
            set
            {
                _claimClicked = value;
                setClaimState();
            }
        }
        public RecompenseHelper reward
        {
            set
            {
                _rewardPanel.setRewards(value);
            }
        }
        
        #endregion
        /// <summary>
        /// Listeners are cleared before adding, so running Start again leaves a single handler per
        /// button.
        /// </summary>
        public void Start()
        {
            windowSpecialized = Interfaces.GameGUI.WindowSpecialized.Collection;
            
            // Starts in the unclaimed state: Claim shown, Continue hidden.
            claimClicked = false;
            
            _claim.onClick.RemoveAllListeners();
            _claim.onClick.AddListener(() =>
            {
                if (onClaimClick != null)
                {
                    onClaimClick();
                    // Set only when a listener exists, so without one the button stays as Claim.
                    claimClicked = true;
                }
            });
            
            _info.onClick.RemoveAllListeners();
            _info.onClick.AddListener(() =>
            {
                if (onInfoClick != null) onInfoClick();
            });
            
            _continue.onClick.RemoveAllListeners();
            _continue.onClick.AddListener(close);
            
            _picture.sprite = GUIUtils.getBundledSprite(_resourceManager.instance,"Mercenary", "merc_reward");
        }

        private void setClaimState()
        {
            _claim.gameObject.SetActive(!_claimClicked);
            _continue.gameObject.SetActive(_claimClicked);
        }
    }
}
