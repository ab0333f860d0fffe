/*
 * Holds the serialized store data for one item: an in-app product, optional costs in soft and hard
 * currency, a delivery time and an optional cost to skip it. Only the two currency costs can be
 * changed after load.
 */
using System;
using TelneDor.Util;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Store
{
	/// <summary>
	/// The store data of a buyable. A cost the data does not set stays null.
	/// </summary>
	[Serializable]
	public class BuyableInfo
	{
		[SerializeField]
		private ProductCatalogItem _iapId;
		[SerializeField]
		private long? _softCurrencyCost;
		[SerializeField]
		private int? _hardCurrencyCost;
		[SerializeField]
		private Utils.TimeSpanWrapper _deliveryTime = new Utils.TimeSpanWrapper();
		[SerializeField]
		private int? _skipDeliveryCost;

		public ProductCatalogItem IapId { get { return _iapId; } }

		public long? SoftCurrencyCost { get { return _softCurrencyCost; } set { _softCurrencyCost = value; } }

		public int? HardCurrencyCost { get { return _hardCurrencyCost; } set { _hardCurrencyCost = value; } }

		public TimeSpan DeliveryTime { get { return _deliveryTime; } }

		public int? SkipDeliveryCost { get { return _skipDeliveryCost; } }

		public BuyableInfo Clone()
		{
			// A shallow copy: the nullable costs are copied as values, while the reference fields
			// stay shared with the original.
			return (BuyableInfo)MemberwiseClone();
		}
	}
}
