/*
 * Platform store contract: a product list refreshed with callbacks, purchase and restore requests,
 * and events for purchases, errors and a finished restore.
 */
using System;
using System.Collections.Generic;
using Plugins.StoreCommon;

namespace Platform.Store
{
	/// <summary>
	/// Магазин платформы: товары, покупки, восстановление покупок
	/// </summary>
	public interface IStoreBinding
	{
		event Action<string, string, string> onProductPurchased;
		event Action<string, string, string> onPurchaseError;
		event Action onRestoreComplete;

		IList<StoreProduct> getProducts();
		void updateProducts(Action onDone, Action<string> onError, string concreteProduct = "");
		/// <summary>
		/// Returns nothing, so callers learn the outcome from onProductPurchased or
		/// onPurchaseError.
		/// </summary>
		void purchaseProduct(string productId, string payload);
		void finishTransaction(string transactionId, string productId = "");
		void triggerUnfinishedTransactions();
		void restore();
		bool isSandbox();
		bool isAvailable();
	}
}
