/*
 * Shows the end-of-season clan league result with a reward panel. Awake wires the continue button
 * to close the dialog and loads the season background from the Leagues bundle, hiding the image
 * when no sprite is found; Start fits the title to its text when headRect is set; init fills in
 * the rewards and the place.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Game.Auxiliary;

namespace GameGUI.Windows.League {
  /// <summary>
  /// Этот диалог позволяет вывести информацию о победе в клановой лиге, после окончания сезона
  /// </summary>
  public class SeasonEndWindow : GUIDialog, ILeagueEndWindow {
    [SerializeField]
    private TextMeshProUGUI _headText;
    [SerializeField]
    private RectTransform headRect;
    [SerializeField]
    private Image _picture;
    [SerializeField]
    private TextMeshProUGUI _rewardText;
    [SerializeField]
    private RewardPanel _rewardPanel;
    [SerializeField]
    private Button _continueButton;

    private readonly LazyInjection<Platform.IResourceManager> _resourceManager = new LazyInjection<Platform.IResourceManager>();

    #region GUIDialog
    protected override void Awake() {
      base.Awake();

      // adding event listeners
      _continueButton.onClick.RemoveAllListeners();
      _continueButton.onClick.AddListener(() => {
        close();
      });

      _picture.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Leagues", "ClansSeasonWin_background");
      _picture.gameObject.SetActive(_picture.sprite != null);
    }

    protected override void Start() {
      if (headRect != null) {
        GUIUtils.updateTitleSize(headRect, _headText);
      }
    }
    #endregion

    public void init(int place, RecompenseHelper recompenceHelper) {
      _rewardPanel.setRewards(recompenceHelper);
      // The label's own text is the format template, so the place replaces {0}; after the first
      // call the template is gone.
      _rewardText.text = string.Format(_rewardText.text, place);
    }
  }
}
