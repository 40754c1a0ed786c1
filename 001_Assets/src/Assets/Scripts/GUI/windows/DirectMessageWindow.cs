using Common;
using Data;
using Platform;
using Server.Auxiliary;

namespace GameGUI
{
	/// <summary>
	/// Displays a direct message with any attached rewards and reports back to the server. show
	/// localizes the title and body, parses rewards only for messages with status "open", and opens
	/// the window. Continue marks the message read. Claim sends the same read message through the
	/// recompense accruer and animates the granted rewards.
	/// </summary>
	public class DirectMessagePresenter
    {
		private IDirectMessageWindow _view;
		private string _messageId;

		private readonly LazyInjection<Server.IServer> _server = new LazyInjection<Server.IServer>();
		private readonly LazyInjection<Data.ILocalization> _localization = new LazyInjection<Data.ILocalization>();
		private readonly LazyInjection<IRecompenseAccruer> _recompenseAccruer = new LazyInjection<IRecompenseAccruer>();
        
        public void show(string messageId, Data.GameObjects.DirectMessage message)
        {
			_messageId = messageId;
			Game.Auxiliary.RecompenseHelper recom = null;
			if (message.status == "open")
			{
				var recompenseParser = new Game.Auxiliary.RecompenseParser();
				// The parse result is cast with as, so if the parser returns any other type, recom
				// is null and the message shows without rewards.
				recom = recompenseParser.parse(message.rewards == null ? null : message.rewards.ConvertAll(entry => (object) entry)) as Game.Auxiliary.RecompenseHelper;
			}

			string title = string.Empty;
			_localization.instance.extractLocalizedStringFromMsg(message.title, out title);

			string msg = string.Empty;
			_localization.instance.extractLocalizedStringFromMsg(message.message, out msg);

            var isPositive = false;
            var hasMinus = false;
			if (recom != null)
			{
				isPositive = !Game.Auxiliary.RecompenseHelperInfo.getInfo(recom).isEmpty;
				// A reward set with negative entries is turned into absolute values for display
				// and does not count as claimable, so a deduction shows as amounts but offers no
				// claim.
				hasMinus = isPositive && Game.Auxiliary.RecompenseHelperInfo.getInfo(recom).hasMinus;

				if (hasMinus)
					recom = recom.Abs();
			}

			// True only for a non-empty reward set with no negative entries; the window is told
			// this to decide whether a claim is offered.
			var hasRecompense = isPositive && !hasMinus;

			var man = TheGame.ioc.getClass<IGUIManager>();

			_view = man.loadWindow<DirectMessageWindow>();
			_view.onClaimClick += onClaimButtonClick;
			_view.onContinueClick += onContinueClick;
			_view.show(title, msg, recom, hasRecompense);
        }

		private void onContinueClick()
		{
			// Skipped when no id was given to show, so no read message is sent for it.
			if (!string.IsNullOrEmpty(_messageId))
			{
				_server.instance.sendMessage(new Data.Server.Game.SMDirectMessageRead(_messageId));
			}
		}

		private void onClaimButtonClick()
		{
			// The read message is sent through the accruer, and the view animates whatever
			// recompense its callback delivers.
			_recompenseAccruer.instance.sendWithDeferredAccrue(new Data.Server.Game.SMDirectMessageRead(_messageId),
				(recompense) =>
				{
					_view.animateRecompence(recompense);
				}, null, false);

			// Disabled right after sending, so a second tap cannot send the claim again.
			_view.changeButtonState(false);
		}
    }
}
