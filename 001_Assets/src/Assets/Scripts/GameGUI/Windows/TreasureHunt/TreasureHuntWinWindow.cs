/*
 * Result dialog with a picture, a reward panel and a claim-then-continue pair of buttons. Awake
 * wires the buttons and loads the picture from a bundle, and init fills the reward panel from the
 * given recompense helper. Claiming raises onClaim and swaps the claim button for the continue
 * button; only the continue button closes the dialog.
 */
using System;
using Game;
using Game.Auxiliary;
using GameGUI.Other;
using Platform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.TreasureHunt
{
    public class TreasureHuntWinWindow : GUIDialog, ITreasureHuntWinWindow
    {
        [SerializeField] private TextMeshProUGUI _headText;
        [SerializeField] private RectTransform headRect;

        [SerializeField] private Image _picture;
        [SerializeField] private RewardPanel _rewardPanel;
        
        [SerializeField] private Button _claimButton;
        [SerializeField] private Button _continueButton;
        
        public event Action onClaim;
        
        /// <summary>
        /// Exposes the claim button's world position to code outside the dialog.
        /// </summary>
        public Vector3 claimButtonPosition => _claimButton.transform.position;

        private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
        
        protected override void Awake()
        {
            base.Awake();

            // Clearing first leaves exactly one runtime handler on each button.
            _claimButton.onClick.RemoveAllListeners();
            _claimButton.onClick.AddListener(() =>
            {
                // Subscribers run before the buttons swap, so the claim button stays visible until
                // they return.
                onClaim.Invoke();
                _claimButton.gameObject.SetActive(false);
                _continueButton.gameObject.SetActive(true);
            });

            _continueButton.onClick.RemoveAllListeners();
            _continueButton.onClick.AddListener(() => { close(); });

            _picture.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Tournament", "tournament_image_01");
            // The picture is hidden when the bundled sprite is not found.
            _picture.gameObject.SetActive(_picture.sprite != null);

        }

        protected override void Start()
        {
            // Title resizing is skipped when no header rect is assigned.
            if (headRect != null)
            {
                GUIUtils.updateTitleSize(headRect, _headText);
            }
        }
        
        public void init(RecompenseHelper recompenceHelper)
        {
            _rewardPanel.setRewards(recompenceHelper);
        }
    }
}
