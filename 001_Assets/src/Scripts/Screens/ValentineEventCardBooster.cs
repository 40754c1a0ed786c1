/*
 * Presents a card-reward animation. init disables the animation, gives the first material of each
 * hero mesh the portrait texture named by the matching heroNames entry, and stores the reward
 * count. playAnimation plays the card animation and effect; after delayMillisec, setCards adds a
 * count sign to the canvas, animates its number from 1 up to the count and raises
 * onRewardCardAnimFinish.
 */
using Platform;
using UnityEngine;
using System.Collections.Generic;
using System;
using GameGUI.Animations;

namespace GameGUI.Screens
{
    public class ValentineEventCardBooster : MonoBehaviour
    {
		static readonly string HeroSpritesFolder = "HeroesPortraits";
        public const string EventNameloc = "dialog/coupling/title";

		[SerializeField] MeshRenderer[] _heroMeshs;
		[SerializeField] Animation _cardAnim;
		[SerializeField] GameObject _effect;
		[SerializeField] Canvas _canvas;
		int _countRes;
		[SerializeField] int delayMillisec = 1200;

		readonly LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();
		readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
		readonly LazyInjection<Animations.IGUIAnimation> _guiAnimation = new LazyInjection<Animations.IGUIAnimation>();

		public Camera mainCameraCanvas { set { _canvas.worldCamera = value; } }

        public void init(List<string> heroNames, int countRes)
        {
			_cardAnim.enabled = false;

			// heroNames needs at least as many entries as there are meshes, since mesh i reads
			// heroNames[i].
			for (var index = 0; index < _heroMeshs.Length; index++)
			{
				var materials = _heroMeshs[index].materials;
				var c = GUIUtils.getBundledSprite(_resourceManager.instance, HeroSpritesFolder, heroNames[index]);
				materials[0].mainTexture = c.texture;
			}

			_countRes = countRes;
		}

		void setCards()
		{
			var resourceManager = TheGame.ioc.getClass<IResourceManager>();

			var signPrefab = resourceManager.getResource<GameObject>("GUI/Widgets/HeroPortraitAddedCount");

			var sign = Instantiate(signPrefab, _canvas.transform);

			sign.transform.localScale = Vector3.one;
			sign.SetActive(true);
			sign.transform.localPosition = new Vector3(0, 0, 5);
			// The sign is placed at local z 5, turned 180 degrees about Y, and then widened to
			// 270.
			sign.transform.localRotation = Quaternion.Euler(0, 180f, 0);

			var rectTr = sign.GetComponent<RectTransform>();
			rectTr.sizeDelta = new Vector2(270f, rectTr.sizeDelta.y);

			var text = sign.GetComponentInChildren<TMPro.TextMeshProUGUI>();

			var numberAnimationSettings = new NumberAdditionSettings
			{
				target = sign,
				from = 1,
				to = _countRes,
				delay = 0.1f,
				easeType = iTween.EaseType.easeOutExpo,
				onChange = value => { text.text = GUIUtils.formatNumber(Common.Utils.roundFloat(value)); }
			};

			_guiAnimation.instance.changeNumber(numberAnimationSettings);

			// Raised right after the number animation is started, not when it ends.
			onRewardCardAnimFinish?.Invoke();
		}

        public void playAnimation()
		{
			_cardAnim.enabled = true;
			_cardAnim.Play();
			_effect.gameObject.SetActive(true);
			_scheduler.instance.schedule(delayMillisec, obj=>setCards(), null);
		}

		public event Action onRewardCardAnimFinish;
	}
}
