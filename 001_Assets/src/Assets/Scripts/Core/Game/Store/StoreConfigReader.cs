/*
 * Registers StoreConfigReader as the IStoreConfigReader service. getConfig collects platform store
 * product ids from three sources in order: packs read from packs.json, then every booster, then
 * every subscription. Empty ids and repeated ids are dropped, so each id appears once, at the
 * position where it was first seen.
 */
using Core;
using Platform.Storage;

namespace Game.Store
{
	public class StoreConfigReaderServiceInitializer : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<IStoreConfigReader, StoreConfigReader>();
		}
	}

	/// <summary>
	/// Собирает товары стора платформы из шаблонов магазина: паки (packs.json), сундуки и подписки
	/// </summary>
	public class StoreConfigReader : IStoreConfigReader
	{
		private const string PacksFileName = "packs.json";

		private readonly ISimpleDiskStorage _simpleStorage;
		private readonly ISimpleLibrary<Booster> _boosterLibrary;
		private readonly ISimpleLibrary<Subscription> _subscriptionLibrary;

		public StoreConfigReader(ISimpleDiskStorage simpleStorage, ISimpleLibrary<Booster> boosterLibrary,
			ISimpleLibrary<Subscription> subscriptionLibrary)
		{
			_simpleStorage = simpleStorage;
			_boosterLibrary = boosterLibrary;
			_subscriptionLibrary = subscriptionLibrary;
		}

		public StoreConfig getConfig()
		{
			var config = new StoreConfig();
			// A null read only skips the packs; boosters and subscriptions are still added.
			var packs = _simpleStorage.readObject<Packs>(PacksFileName);
			if (packs != null)
			{
				foreach (var pack in packs.objects.Values)
				{
					addItem(config, pack.product_id);
				}
			}
			foreach (var id in _boosterLibrary.keys)
			{
				addItem(config, _boosterLibrary.itemById(id).product_id);
			}
			foreach (var id in _subscriptionLibrary.keys)
			{
				addItem(config, _subscriptionLibrary.itemById(id).product_id);
			}
			return config;
		}

		private static void addItem(StoreConfig config, string productId)
		{
			// An id shared by several sources, e.g. a pack and a booster, keeps its earlier
			// position from the pack.
			if (!string.IsNullOrEmpty(productId) && !config.items.Contains(productId))
			{
				config.items.Add(productId);
			}
		}
	}
}
