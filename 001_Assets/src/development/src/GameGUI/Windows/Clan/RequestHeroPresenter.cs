/*
 * Opens the hero request windows and connects them to the request model. showRequestWindow lists
 * the requestable heroes sorted by rarity, faction and id, and passes a chosen hero to the model
 * before closing the window. showRequestCompleteWindow marks the finished request as shown, fills
 * the completion window, and lets it open the donator list for that request. showDonatorWindow
 * chooses the completed or current donators depending on isComplete.
 */
using Controls;
using Data;
using Data.GameObjects;
using Data.GameObjects.Clan;
using System;
using System.Collections.Generic;
using Game;
using GameGUI;
using GameGUI.Windows.Clan;

public class RequestHeroPresenter
{
    private readonly IGUIManager _guiManager;
    private readonly IRequestHeroModel _requestModel;

    private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();

    private GameGUI.Windows.Chat.RequestHeroWindow _requestWindow;
    private RequestHeroCompleteWindow _requestFinishedWindow;
    
    private RequestHeroCompleteWindow _requestComplete;
    private GameGUI.Windows.Chat.DonatorsWindow _donatorsWindow;

    public RequestHeroPresenter(IGUIManager guiManager, IRequestHeroModel requestModel)
    {
        _guiManager = guiManager;
        _requestModel = requestModel;
    }

    public void shutDown(IGUIView a)
    {
        
    }

    public void showRequestWindow()
    {
        _requestWindow = _guiManager.loadWindow<GameGUI.Windows.Chat.RequestHeroWindow>();
        _requestWindow.show();
        var cardList = _requestModel.getHeroToRequests();
        // Sorts in place the list the model returns, before the window displays it.
        cardList.Sort(compareActivatableRarityFactionIdent);
        _requestWindow.writeRequestList(cardList);
        _requestWindow.onRequestHeroCLick += requestCard;
        _requestWindow.onClosing += shutDown;
    }

    public void showRequestCompleteWindow(string requestId)
    {
        _requestComplete = _guiManager.loadWindow<RequestHeroCompleteWindow>();
        var requestData = _requestModel.getRequestCompleteDataById(requestId);
        // isShow is the flag RequestHeroCompleteWaiter checks before it queues a completed
        // request.
        requestData.isShow = true;
        _requestComplete.show(requestData);
        // Looks up the requested hero by id in the player's heroes, so that hero must be present
        // there.
        _requestComplete.setRequestCard(_playerState.instance.state.heroes.by_id[requestData.hero]);
        _requestComplete.onShowDonators += () =>
        {
            showDonatorWindow(requestId, true);
        };
    }

    public void showDonatorWindow(string requestId, bool isComplete = false)
    {
        _donatorsWindow = _guiManager.loadWindow<GameGUI.Windows.Chat.DonatorsWindow> ();
        _donatorsWindow.show();
        var donatorData = new List<GODonatorsInfo>();
        // Completed requests read the final donators; otherwise the current donators of the
        // player's own request are read.
        donatorData = isComplete ? _requestModel.getCompleteDonators(requestId) : _requestModel.getMyDonators(requestId);
        _donatorsWindow.setDonatorsDataSource(donatorData);
    }

    private void requestCard(string id)
    {
        _requestModel.initRequest(id);
        // The model is told first, and the window is closed afterwards.
        _requestWindow.close();
    }
    
    private int compareActivatableRarityFactionIdent(PlayerHero first, PlayerHero second)
    {
        // Passes both heroes' rarity, faction and id to GOUtils.compareRarityFactionIdent.
        return GOUtils.compareRarityFactionIdent(first.goHero.Rarity, second.goHero.Rarity, first.goHero.Faction, second.goHero.Faction, first.id, second.id);
    }
}
