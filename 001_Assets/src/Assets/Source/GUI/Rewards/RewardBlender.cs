/*
 * Shows a short-lived reward popup, either following a 3D world point or placed at a UI position,
 * and removes itself when its animation ends. load fetches the widget through the GUI loader.
 * showWorld or showUI sets the placement, and both then call show. show drops negative amounts,
 * gives up on an empty reward, fills the panel and starts a coroutine that waits for the
 * animator's "Done" state before calling disableDestroy. While a world position is set, LateUpdate
 * projects it again every frame so the popup follows the camera.
 */
using System.Collections;
using Game;
using Game.Auxiliary;
using UnityEngine;
using UnityEngine.SceneManagement;
using Platform;

namespace GameGUI {
  public class RewardBlender : GUIView {
    [SerializeField]
    private RectTransform _container;

    [SerializeField]
    private RewardPanel _rewardPanel;

    [SerializeField]
    private Animator _rewardPanelAnimator;

    /// <summary>
    /// The root canvas rect is cached on first use; its width and height turn viewport coordinates
    /// into anchored positions.
    /// </summary>
    private RectTransform _rootCanvas {
      get {
        if (__rootCanvas == null) {
          __rootCanvas = gameObject.findRoot<Canvas> ().GetComponent<RectTransform> ();
        }
        return __rootCanvas;
      }
    }
    
    private RectTransform __rootCanvas;
    private Vector3? _worldPosition;

    protected override void Start() {
      base.Start();

      _rewardPanel.GetComponent<Canvas> ().sort (GUIConstant.Sorting.CurrencyDiff);
    }
    
    void LateUpdate() {
      if (_worldPosition == null) {
        return;
      }

      var mainCamera = Camera.main;
      if (mainCamera == null) {
        return;
      }
      var screenPos = mainCamera.WorldToViewportPoint (_worldPosition.Value);
      // A point behind the camera has z < 0, and multiplying by its sign negates the whole vector,
      // which flips that mirrored projection.
      screenPos *= Mathf.Sign (screenPos.z);
      // Example: viewport (0.5, 0.25) on a 1080x1920 root canvas gives anchoredPosition (540,
      // 480), measured from the bottom-left corner because showWorld pinned the anchors at (0, 0).
      var pointX = screenPos.x * _rootCanvas.rect.width;
      var pointY = screenPos.y * _rootCanvas.rect.height;
      _container.anchoredPosition = new Vector2 (pointX, pointY);
    }

    private void OnDisable() {
      gameObject.disableDestroy ();
    }

    public static RewardBlender load() {
      return TheGame.ioc.getClass<IGUILoader>().loadWidget<RewardBlender>();
    }

    public void showWorld(Vector3 worldPosition, RecompenseHelper recompense) {
      _worldPosition = worldPosition;

      _container.anchorMax = _container.anchorMin = new Vector2 (0, 0);

      show(recompense);
    }

    public void showUI(Vector3 uiPosition, RecompenseHelper recompense) {
      // _worldPosition stays null here, so LateUpdate never moves the popup; it sits 40 units
      // above the given point.
      transform.position = uiPosition + new Vector3(0, 40);

      show(recompense);
    }

    /// <summary>
    /// A null reward, or one whose amounts are all zero or negative, disables the widget without
    /// showing anything; for example, gold of -5 is clamped to 0 before the emptiness check.
    /// </summary>
    void show(RecompenseHelper recompense) {
      if (recompense == null) {
        gameObject.disableDestroy ();
        return;
      }

      // не используем числа < 0
      RecompenseHelper rewards = new RecompenseHelper
      {
        exp = recompense.exp > 0 ? recompense.exp : 0,
        gold = recompense.gold > 0 ? recompense.gold : 0,
        premium = recompense.premium > 0 ? recompense.premium : 0,
        vip_points = recompense.vip_points > 0 ? recompense.vip_points : 0,
        tech_points = recompense.tech_points > 0 ? recompense.tech_points : 0,
        autobattle_points = recompense.autobattle_points > 0 ? recompense.autobattle_points : 0,
      };

      // не показываем ничего (нулевые награды не будут показаны)
      if (RecompenseHelperInfo.getInfo(rewards).isEmpty) {
        gameObject.disableDestroy ();
        return;
      }
      
      _rewardPanel.setRewards(rewards);

      base.show();

      StartCoroutine(waitAnimationAndDestroy());
    }
    
    IEnumerator waitAnimationAndDestroy() {
      // Polls layer 0 once per frame; the popup stays until the animator enters a state named
      // "Done".
      while (!_rewardPanelAnimator.GetCurrentAnimatorStateInfo(0).IsName("Done")) {
        yield return null;
      }

      gameObject.disableDestroy();
    }
  }
}
