/*
 * A physical incentive: a product plus the shipping address and an optional shipping date.
 */
using System;

namespace NAssess.FollowUp
{
	public class StockIncentive : Incentive
	{
		private StockProduct product;
		private string shippingAddress;
		private DateTime? shippingDate;

		/// <summary>
		/// EventTracker.AssignStockIncentive sets this when it assigns the incentive.
		/// </summary>
		public string ShippingAddress {
			get { return shippingAddress; }
			set { shippingAddress = value; }
		}

		public StockProduct Product {
			get { return product; }
			set { product = value; }
		}

		public DateTime? ShippingDate {
			get { return shippingDate; }
			set { shippingDate = value; }
		}
	}
}
