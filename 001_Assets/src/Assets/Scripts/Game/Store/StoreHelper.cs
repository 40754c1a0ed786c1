/*
 * Gives static entry points to the store. Each open call uses a new ShopPresenter from IoCHelper.
 * Refreshing an open window reloads its category through the window's model, and cashback is
 * claimed through a temporary StoreScreenModel that is disposed once its result arrives. The class
 * also converts server end times to client time and sends shop funnel statistics together with the
 * fb_analytics group fields.
 */
using System;
using System.Collections.Generic;
using Core;
using Game.Auxiliary;
using Game.Stat;
using Server;

namespace Game.Store
{
	/// <summary>
	/// Вход в магазин отовсюду: открыть категории или категорию, обновить открытый магазин,
	/// забрать кэшбэк, статистика магазина
	/// </summary>
	public static class StoreHelper
	{
		private const string LogTag = "StoreHelper";

		public static void showAnyCategoryStore()
		{
			IoCHelper.instantiate<ShopPresenter>().showAnyCategoryStore();
		}

		public static void showStore(ProductCategory category)
		{
			showStore(category, null);
		}

		public static void showStore(ProductCategory category, Action<ShopWindow> initWindow)
		{
			IoCHelper.instantiate<ShopPresenter>().showStore(category, initWindow);
		}

		/// <summary>
		/// Перечитывает товары открытой категории и показывает их заново
		/// </summary>
		public static void updateStoreContent(ShopWindow view)
		{
			view.model.getStoreItems(view.category, items =>
			{
				view.items = items;
				// Items are stored and the same category is shown again only after the model
				// delivers them; on failure the window keeps its old items and only an error is
				// logged.
				view.show(view.category);
			}, () => TheGame.ioc.getClass<ILog>().LogErrorFormat(LogTag, "can't update store '{0}'", view.category));
		}

		public static void claimCash(Action<RecompenseHelper> onDone)
		{
			var model = IoCHelper.instantiate<StoreScreenModel>();
			model.claimCashBack(recompense =>
			{
				// The model is disposed before onDone runs, so onDone must not use it.
				model.Dispose();
				onDone(recompense);
			});
		}

		/// <summary>
		/// Момент окончания по времени сервера -> по времени клиента
		/// </summary>
		public static long getTimer(long serverStop)
		{
			var serverTime = TheGame.ioc.getClass<IServerTime>();
			// Shifts the time by the difference between the two offsets; for example, serverStop
			// 1000 with serverOffset 30 and clientOffset 10 gives 1020.
			return serverStop + (serverTime.serverOffset - serverTime.clientOffset);
		}

		public static void shopStat(string step, string productId, bool fromRestore, string category, string option,
			float? timeOnScreen, bool isRealBuy)
		{
			var ev = new StatEvent(StatEventType.shop_funnel, new List<EventField>());
			ev.customFields.Add(new EventField("deal_id", EventFieldType.td16, productId));
			ev.customFields.Add(new EventField("step", EventFieldType.pd16, step));
			ev.customFields.Add(new EventField("category", EventFieldType.td16, category));
			// Booleans go out as 1 or 0 in ui8 fields.
			ev.customFields.Add(new EventField("from_restore", EventFieldType.ui8, fromRestore ? 1 : 0));
			ev.customFields.Add(new EventField("is_real_buy", EventFieldType.ui8, isRealBuy ? 1 : 0));
			if (timeOnScreen != null)
			{
				// time_on_screen is added only when a time was given, and option only when it is
				// non-empty.
				ev.customFields.Add(new EventField("time_on_screen", EventFieldType.ui16, (float)timeOnScreen));
			}
			if (!string.IsNullOrEmpty(option))
			{
				ev.customFields.Add(new EventField("option", EventFieldType.s, option));
			}
			TheGame.ioc.getClass<IStat>().sendEvent(ev, StatFieldsName.FieldGroups.fb_analytics);
		}
	}
}
