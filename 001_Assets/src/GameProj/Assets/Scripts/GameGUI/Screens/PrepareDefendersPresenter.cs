/*
 * Drives the defenders preparation window. init prepares the model's editing lists, loads and
 * shows a window bound to them, and routes its events into model edits. Each edit, show or model
 * change refreshes the price, the accept button and the weights. Closing the window disposes the
 * editing state and unsubscribes, so init can run again.
 */
using System;
using System.Linq;

using Common;
using Data.GameObjects;
using GameGUI.ListView;


namespace GameGUI.Screens
{
	public class PrepareDefendersPresenter : IDisposable
	{
		readonly LazyInjection<IDefendersScreenModel> _model = new LazyInjection<IDefendersScreenModel>();
		readonly IGUIManager _guiManager;
		PrepareDefendersWindow _view;
		bool _isInited;

		public PrepareDefendersPresenter(IGUIManager guiManager)
		{
			_guiManager = guiManager;
		}

		/// <summary>
		/// Does nothing while already inited; prepareChanges must come first because it creates the
		/// lists handed to setModels.
		/// </summary>
		public void init()
		{
			if (!_isInited)
			{
				_model.instance.prepareChanges();
				_model.instance.onDefendersChanged += onDefendersChanged;
				_view = _guiManager.loadWindow<PrepareDefendersWindow>();
				_view.setModels(_model.instance.newTeamList, _model.instance.availableHeroesModel);

				_view.onHeroRemove += prepareDefenders_onHeroRemove;
				_view.onHeroesSwap += prepareDefenders_teamChanged;
				_view.onChangeTeam += prepareDefenders_onChangeTeam;
				_view.onShow += (GUIDialog _) => {
					prepareDefenders_onShow();
				};
				_view.onClosed += (IGUIView _) =>
				{
					Dispose();
				};

				_view.show();

				refreshDifficulty(true);
				_isInited = true;
			}
		}


		public void Dispose()
		{
			if (_model.safeInstance != null)
			{
				_model.safeInstance.disposeChanges();
				_model.safeInstance.onDefendersChanged -= onDefendersChanged;
			}

			_isInited = false;
		}

		void onDefendersChanged(bool teamChanged)
		{
			refreshDifficulty();
		}


		void prepareDefenders_onShow()
		{
			refreshDifficulty();
		}


		/// <summary>
		/// Needs at least three heroes, otherwise only a tooltip appears; an unchanged team is not
		/// sent, but the window closes either way.
		/// </summary>
		void prepareDefenders_onChangeTeam()
		{
			if (isChangePossible())
			{
				bool isChanged;
				_model.instance.getChangePrice(out isChanged);
				if (isChanged)
				{
					var heroIdents = _model.instance.newTeamList.current.Select(e => e.id).ToList();
					_model.instance.defendersChangeTeam(heroIdents);
				}

				_view.close(true, true);
			}
			else
			{
				Tooltip.show("defenders_not_full", _view.toolTipButton);
			}
		}


		void prepareDefenders_teamChanged(string heroClickedIdent, string draggingHero)
		{
			_model.instance.swapHero(heroClickedIdent, draggingHero);
			refreshDifficulty();
		}


		void prepareDefenders_onHeroRemove(string id)
		{
			_model.instance.removeHero(id);
			refreshDifficulty();
		}


		bool isChangePossible()
		{
			return _model.instance.newTeamList.current.Count >= 3;
		}


		/// <summary>
		/// instant goes to setNextWeight; only init passes true.
		/// </summary>
		void refreshDifficulty(bool instant = false)
		{
			bool isChanged;
			var price = _model.instance.getChangePrice(out isChanged);
			_view.setAcceptButtonState(price, isChangePossible(), isChanged);
			_view.setNextWeight(_model.instance.getStartWeight(), _model.instance.getCurrentWeight(), isChanged, instant);
		}
	}
}
