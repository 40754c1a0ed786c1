using Data.GameObjects;

namespace Game.Offers
{
	/// <summary>
	/// Какое предложение игрок уже видел: по нему не показываем то же предложение снова
	/// </summary>
	public class OfferSaveData
	{
		public string id;
		public string ident;
		public long started_at;

		public static OfferSaveData fromOfferData(OfferData offerData)
		{
			return new OfferSaveData
			{
				id = offerData.id,
				ident = offerData.ident,
				started_at = offerData.started_at
			};
		}

		public bool equals(OfferSaveData other)
		{
			return other != null && id == other.id && ident == other.ident && started_at == other.started_at;
		}
	}
}
