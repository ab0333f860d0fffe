/*
 * Everything the store needs from an item it sells: its product ids, optional costs in each
 * currency, delivery timing, and BuyApply with its CanBuyApply check.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace Store
{
	public interface IBuyable
	{
		event Action BuyApplyChanged;

		ProductCatalogItem IapId { get; }
		IEnumerable<ProductCatalogItem> AllIapIds { get; }
		long? SoftCurrencyCost { get; }
		int? HardCurrencyCost { get; }
		bool IsSoftCurrencyPurchaseLocked { get; }
		TimeSpan DeliveryTime { get; }
		int? SkipDeliveryCost { get; }

		void BuyApply(int quantity);
		bool CanBuyApply(int quantity);
	}
}
