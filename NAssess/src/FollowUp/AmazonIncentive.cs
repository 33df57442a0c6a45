/*
 * A digital incentive identified by a code, with purchase and expiration dates and a monetary
 * value.
 */
using System;

namespace NAssess.FollowUp
{
	public class AmazonIncentive : DigitalIncentive
	{
		private string code;
		private DateTime expirationDate;
		private DateTime purchaseDate;
		private decimal value;

		public string Code
		{
			get { return code; }
			set { code = value; }
		}
		public DateTime ExpirationDate
		{
			get { return expirationDate; }
			set { expirationDate = value; }
		}
		public DateTime PurchaseDate
		{
			get { return purchaseDate; }
			set { purchaseDate = value; }
		}
		public override decimal Value
		{
			get { return value; }
			set { this.value = value; }
		}

		/// <summary>
		/// The string form is the code alone, or null when no code has been assigned.
		/// </summary>
		public override string ToString()
		{
			return Code;
		}
	}
}
