/*
 * An item that carries a settable discount and the date that discount ends.
 */
using System;

namespace Store
{
	public interface IDiscountableBuyable
	{
		float Discount { get; set; }
		DateTime DiscountExpireDate { get; set; }
	}
}
