/*
 * Displays one inventory entry from a GearWrapper and forwards button presses to onClick. update
 * copies the wrapper's id, tier, status and type, then picks the icon, shows the tier number only
 * for gear items and the tier frame only for other types, colors the status mark and hides the
 * count. showCount, selection, the craft highlight, the tooltip and the animator triggers adjust
 * the display after update.
 */
using System;
using Data.GameObjects;
using Platform;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Gear
{
	// Ячейка предмета снаряжения (снаряжение, камень, книга): иконка, тир, рамка, статус, количество; по нажатию - onClick
	public class GearItem : MonoBehaviour
	{
		public enum Animation
		{
			Appeared,
			Added,
			Pulse,
			Crafted
		}

		/// <summary>
		/// Status mark colors: EquipColor for equipped items, CraftColor for items that can be
		/// crafted now.
		/// </summary>
		public static readonly Color EquipColor = GUIUtils.hexToColor("35991AFF");
		public static readonly Color CraftColor = GUIUtils.hexToColor("FFA62EFF");

		[SerializeField] private Image _icon;
		[SerializeField] private Image _frame;
		[SerializeField] private Text _tier;
		[SerializeField] private Text _count;
		[SerializeField] private Image _status;
		[SerializeField] private GameObject _selected;
		[SerializeField] private GameObject _craftable;
		[SerializeField] private Animator _animator;
		[SerializeField] private Button _button;

		private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();

		private bool _canCraftNow;

		public Action onClick;

		public Button button { get { return _button; } }

		public GearWrapper wrapper { get; private set; }

		public string id { get; private set; }

		public string inventoryId { get; private set; }

		public int tier { get; private set; }

		public GOInventoryType type { get; private set; }

		public GearStatus status { get; private set; }

		// можно изготовить сейчас: значок изготовления
		public bool canCraftNow
		{
			get { return _canCraftNow; }
			set
			{
				_canCraftNow = value;
				_craftable.SetActive(value);
			}
		}

		public static GearItem prefab()
		{
			return Resources.Load<GearItem>("GUI/Widgets/GearItem");
		}

		void Awake()
		{
			// The listener is added once here; a press with no onClick set does nothing.
			_button.onClick.AddListener(click);
		}

		// showTier - номер тира у снаряжения, showFrame - рамка тира у камней и книг
		public void update(GearWrapper wrapper, bool showTier = true, bool showFrame = true)
		{
			this.wrapper = wrapper;
			id = wrapper.id;
			inventoryId = wrapper.inventoryId;
			tier = wrapper.tier;
			status = wrapper.status;
			// A wrapper without a template counts as gear_item, so it gets a tier number and no
			// frame.
			type = wrapper.template != null ? wrapper.template.type : GOInventoryType.gear_item;

			// Gems have one sprite per tier, so id gem at tier 3 uses gem_3; other types use the
			// id alone.
			string spriteName = type == GOInventoryType.gear_gem ? string.Format("{0}_{1}", id, tier) : id;
			_icon.sprite = _resourceManager.instance.getBundledSprite("Items", spriteName);

			bool tierShown = showTier && type == GOInventoryType.gear_item;
			_tier.gameObject.SetActive(tierShown);
			if (tierShown)
			{
				_tier.text = tier.ToString();
			}

			bool frameShown = showFrame && type != GOInventoryType.gear_item;
			// The frame is shown only when a sprite comes back for this tier; a null sprite hides
			// it.
			Sprite frame = frameShown ? GUIConstant.getInventoryFrameSprite(tier.ToString()) : null;
			_frame.sprite = frame;
			_frame.gameObject.SetActive(frame != null);

			// The status mark appears for Equipped and CraftableNow and is hidden otherwise; it
			// takes the craft color only for CraftableNow.
			_status.gameObject.SetActive(status == GearStatus.Equipped || status == GearStatus.CraftableNow);
			_status.color = status == GearStatus.CraftableNow ? CraftColor : EquipColor;

			// Every update hides the count, so showCount has to be called afterwards to show it.
			_count.gameObject.SetActive(false);
			canCraftNow = status == GearStatus.CraftableNow;
		}

		// имеющееся количество / нужное для рецепта
		public void showCount(int count, int required)
		{
			_count.gameObject.SetActive(true);
			_count.text = string.Format("{0}/{1}", count, required);
			// For example, 2/5 shows in the warning color, while 5/5 or 6/5 shows in white.
			_count.color = count >= required ? Color.white : GUIConstant.ColorWarning;
		}

		public void showSelected()
		{
			_selected.SetActive(true);
		}

		public void showNormal()
		{
			_selected.SetActive(false);
		}

		// без подсветки возможности изготовления
		public void inActiveCraftable()
		{
			canCraftNow = false;
			// Keeps the mark for equipped items only, so a CraftableNow item loses both the mark
			// and the craft icon.
			_status.gameObject.SetActive(status == GearStatus.Equipped);
		}

		public void showTooltip()
		{
			Tooltip.show(new Tooltip.Settings(Tooltip.Type.reward_inventory, id, gameObject), transform);
		}

		public void initAnimation()
		{
			_animator.enabled = true;
		}

		public void play(Animation animation)
		{
			// Trigger names are the enum member names, so renaming a member requires renaming the
			// Animator trigger.
			_animator.SetTrigger(animation.ToString());
		}

		public void stopPulse()
		{
			// Only clears a pending Pulse trigger.
			_animator.ResetTrigger(Animation.Pulse.ToString());
		}

		private void click()
		{
			if (onClick != null)
			{
				onClick();
			}
		}
	}
}
