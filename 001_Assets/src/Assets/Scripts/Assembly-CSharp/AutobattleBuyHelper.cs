/*
 * Offers auto-battle points for sale. It loads the auto_battle store products, shows a warning
 * dialog with the first product's price, and buys that product when the player presses OK. The
 * store model is disposed when the dialog closes, or right away if no product comes back.
 */
using Game;
using Game.Store;
using GameGUI.Windows;

public static class AutobattleBuyHelper
{
	public static void showDialog()
	{
		StoreScreenModel storeModel = Core.IoCHelper.instantiate<StoreScreenModel>();
		IPlayerState playerState = TheGame.ioc.getClass<IPlayerState>();
		storeModel.getStoreItems(ProductCategory.auto_battle, delegate(System.Collections.Generic.IList<ProductWrapper> products)
		{
			ProductWrapper autobattleProduct = default(ProductWrapper);
			// A null or empty list means nothing to sell, so no dialog appears and the model is
			// released here.
			if (products == null || products.Count == 0)
			{
				storeModel.Dispose();
				return;
			}
			autobattleProduct = products[0];
			GameGUI.MessageBoxWindow simpleWarningWindow = SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.NoAutoBattlePoints, new GameGUI.MessageBoxWindow.Params
			{
				buttonType = GameGUI.MessageBoxWindow.ButtonsType.OkCancel,
				price = autobattleProduct.pack.price,
				descriptionLocale = "dialog/message/description/buy_autobattle_tickets",
				payButtonLocale = "dialog/general/button/buy"
			});
			// The translated description is used as a format string, and its placeholder gets the
			// pack's autobattle point count.
			simpleWarningWindow.descriptionLabel.text = string.Format(simpleWarningWindow.descriptionLabel.text, autobattleProduct.pack.items.autobattle_points);
			simpleWarningWindow.onOk += delegate
			{
				storeModel.purchase(autobattleProduct);
			};
			simpleWarningWindow.onClosed += delegate
			{
				storeModel.Dispose();
			};
		});
	}
}
