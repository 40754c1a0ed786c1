// Stand-in for the store plugin (Plugins.StoreCommon.StoreProduct): a product as the store lists it.
namespace Plugins.StoreCommon
{
	public class StoreProduct
	{
		public string productId;
		public string title;
		public string description;
		// The price as the store shows it, with its currency sign.
		public string formatedPrice;
		// The price in millionths of the currency unit.
		public float price;
		public string currency;
		public string androidPrice;
		public string priceTier;
		// The store's own record of the product.
		public string product;
	}
}
