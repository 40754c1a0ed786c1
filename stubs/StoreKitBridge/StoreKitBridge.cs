// Stand-in for the in-app purchase plugin (Plugins.StoreKitPlugin.StoreKitBridge): a plain stand-in, no payment service.
// Products are listed as asked; a purchase always answers unpaid (onError, cancelled); nothing is ever bought or restored.
using System;
using System.Collections.Generic;
using Plugins.StoreCommon;

namespace Plugins.StoreKitPlugin
{
	public static class StoreKitBridge
	{
		public const string PurchaseCancelled = "cancelled";

#pragma warning disable 0067 // never raised: nothing is ever paid, and the plugin sends no message here
		// (transactionId, productId, receipt)
		public static event Action<string, string, string> onPurchased;
		// (transactionId, productId, error)
		public static event Action<string, string, string> onError;
		public static event Action<string> onSendMessage;
#pragma warning restore 0067
		public static event Action onRestoreComplete;

		public static void init(string publicKey)
		{
		}

		public static bool isAvailable()
		{
			return true;
		}

		public static bool isSandbox()
		{
			return false;
		}

		// Each id asked for is listed, with no price: there is no store to price it.
		public static void validateProductIdentifiers(string[] productIds, Action<IList<StoreProduct>> onDone, Action<string> onFail)
		{
			var products = new List<StoreProduct>();
			foreach (string id in productIds ?? new string[0])
			{
				products.Add(new StoreProduct { productId = id, title = id, description = string.Empty, formatedPrice = string.Empty, currency = string.Empty,
					androidPrice = string.Empty, priceTier = string.Empty, product = string.Empty });
			}
			// onFail is never called: every listing succeeds.
			onDone?.Invoke(products);
		}

		// No payment can be made: the purchase answers cancelled.
		public static void purchaseProduct(string productId, string payload)
		{
			// The transaction id is empty, since no transaction is ever made.
			onError?.Invoke(string.Empty, productId, PurchaseCancelled);
		}

		public static void finishTransaction(string transactionId, string productId)
		{
		}

		// No transaction was ever made: none is unfinished.
		public static void triggerUnfinishedTransactions()
		{
		}

		// Nothing was bought: the restore completes with nothing.
		public static void restore()
		{
			onRestoreComplete?.Invoke();
		}
	}
}
