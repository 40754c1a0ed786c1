/*
 * Popup listing the messages a player can set for one building or for defenders. An init method
 * stores the current choice and a callback that sends a new choice to the model, then fills the
 * list filtered by category. Clicking a row sends the choice, refreshes the row markers and hides
 * the window, which raises onHide.
 */
using System;
using Game;
using GameGUI.ListView;
using Interfaces.GameGUI;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.TauntMessage
{
	public class TauntMessageSubWindow : MonoBehaviour, IItemClickedListener, IGUISpecialized
	{
		[SerializeField] private Image _background;
		[SerializeField] private ItemsListView _availableList;
		[SerializeField] private Button _hideButton;
		
		private readonly LazyInjection<ITauntMessageModel> _tauntMessageModel = new LazyInjection<ITauntMessageModel>();
		
		public event Action onHide;
		
		private Action _onSelected;
		/// <summary>
		/// Uses the same delegate that initBuilding and initDefenders assign, so each init replaces
		/// any handler added here.
		/// </summary>
		public event Action onSelected
		{
			add
			{
				_onSelected += value;
			}
			remove
			{
				_onSelected -= value;
			}
		}

		private string _selectedMessageId;
		
		private void OnEnable()
		{
			windowSpecialized = WindowSpecialized.Pvp;
		}
		
		public WindowSpecialized windowSpecialized
		{
			set
			{
				GUIUtils.setBackWindowSpec(_background, null, value);
			}
		}

		public void initBuilding(string buildingId, string currentMessageId)
		{
			_selectedMessageId = currentMessageId;
			_onSelected = 
				delegate
				{
					_tauntMessageModel.instance.setBuildingMessage(buildingId, _selectedMessageId);
				};
			
			init(Category.pvp_site);
		}
		
		public void initDefenders()
		{
			_selectedMessageId = _tauntMessageModel.instance.currentDefendersMessage;
			_onSelected = 
				delegate
				{
					_tauntMessageModel.instance.setDefendersMessage(_selectedMessageId);
				};
			
			init(Category.defenders);
		}

		public void onItemClicked(GameObject itemGameObject, object itemData, ItemsListView handlerListView)
		{
			var template = (TauntMessageTemplate)itemData;
			_selectedMessageId = template.message_id;
			// The callbacks read _selectedMessageId when invoked, so they send the id set just
			// above.
			_onSelected();
			
			_availableList.viewModel.refresh();
			
			hide();
		}

		private void init(Category category)
		{
			// Each bound row marks itself selected when its id equals _selectedMessageId, which is
			// why the list is refreshed after a click.
			_availableList.onSetData +=
				delegate(object dataObject, GameObject go)
				{
					var available = (TauntMessageTemplate)dataObject;
					go.GetComponent<TauntMessagePicker>().show(available.message_id == _selectedMessageId, available.l10n);
				};
			
			var viewModel = new ItemsListViewModel<TauntMessageTemplate>(_tauntMessageModel.instance.getSettableMessages(category));
			_availableList.viewModel = viewModel;
			
			_hideButton.onClick.AddListener(hide);
		}

		private void hide()
		{
			if (onHide != null)
			{
				onHide();
			}

			gameObject.SetActive(false);
		}
	}
}
