using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Common;
using Game;
using Game.Mercenary;
using Platform;
using UnityEngine;

namespace Helpers
{
	/// <summary>
	/// fairPrice is the unrounded formula result, while rentMin and rentMax are rounded up to whole
	/// units.
	/// </summary>
	public class RentPrice
	{
		public float fairPrice;
		public int rentMin;
		public int rentMax;
	}

	public static class MathHelper
	{
		/// <summary>
		/// Высчитывает добычу клан-холдера.
		/// </summary>
		public static int captureStashValue(int _targetClanStash, float stash_steal_coef_1, float stash_steal_coef_2, float stash_steal_coef_3)
		{
			var prize = 0;
			// If any coefficient is zero or negative, the result stays 0. Example: stash 1000,
			// coefficients 1000, 1 and 0.1 give atan(1·Deg2Rad)≈0.01745, then
			// 1000·(0.01745+0.1)≈117.
			if (stash_steal_coef_1 > 0 && stash_steal_coef_2 > 0 && stash_steal_coef_3 > 0)
				prize = Mathf.RoundToInt(_targetClanStash * (Mathf.Atan(_targetClanStash / stash_steal_coef_1 * Mathf.Deg2Rad) / stash_steal_coef_2 + stash_steal_coef_3));
			return prize;
		}
			
		/// <summary>
		/// Получить границы цены за аренду. По старой формуле.
		/// </summary>
		public static RentPrice getRentRange(int weight)
		{
			var mercenaryLibrary = Core.IoCUtility.instantiateWithDependencies<MercenaryLibrary>(TheGame.ioc);
			// price = weight^hire_2 · hire_1 + hire_3. With weight 4, hire_2 2, hire_1 3 and
			// hire_3 5, this gives 53. A holder range of [0.5, 1.5] then yields min 27 and max 80
			// via Ceiling.
			var price = Mathf.Pow(weight, mercenaryLibrary.mercTemplate.merc_coefs.hire_2) * mercenaryLibrary.mercTemplate.merc_coefs.hire_1 + mercenaryLibrary.mercTemplate.merc_coefs.hire_3;
			return new RentPrice() 
			{ 
				fairPrice = price, 
				rentMin = (int)Math.Ceiling(price * mercenaryLibrary.mercTemplate.holder_coef_range[0]), 
				rentMax = (int)Math.Ceiling(price * mercenaryLibrary.mercTemplate.holder_coef_range[1])
			};
		}

		public static string getBeforeDiscountFormatedPrice(string formatedPrice, float price, int discountRate)
		{
			// Rates outside 1–99 are rejected, because 100 would divide by zero and 0 would mean
			// no discount.
			if (string.IsNullOrEmpty(formatedPrice) || discountRate <= 0 || discountRate >= 100)
			{
				return null;
			}

			// The greedy pattern spans from the first digit to the last, so "$4.99" yields one
			// match "4.99". Formats without exactly one match return null.
			Regex regex = new Regex(@"\d+.*\d+|\d+");
			MatchCollection matches = regex.Matches(formatedPrice);

			if (matches.Count != 1)
			{
				return null;
			}

			price = price / 1000000;
			// Example: price 4990000 scales to 4.99. At 50% off, this becomes 4.99·100/50 = 9.98
			// before simplifyCurrency.
			float priceBeforeDiscount = price * 100 / (100 - discountRate);
			priceBeforeDiscount = Utils.simplifyCurrency(priceBeforeDiscount);

			CultureInfo culture = null;
			try
			{
				culture = new CultureInfo(PlatformStuff.getCurrentCultureCode());
			}
			catch
			{
				// An unknown culture code returns null rather than formatting the price in the
				// wrong locale.
				return null;
			}
			string priceFormated = string.Format(culture, "{0:N}", priceBeforeDiscount);

			// Only the numeric part is swapped, so the currency symbol and layout of the original
			// string are kept.
			return formatedPrice.Replace(matches[0].Value, priceFormated);
		}
	}
}
