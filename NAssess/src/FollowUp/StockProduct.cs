using System;
using System.Reflection;

namespace NAssess.FollowUp {
    /// <summary>
	/// Represents a product NAssess can be aware of.
	/// </summary>
	public class StockProduct {
		#region Properties

		private int id;
		public int Id {
			get {return this.id;}
			set {this.id = value;}
		}

		private string name;
		public string Name {
			get {return this.name;}
			set {this.name = value;}
		}

		private int quantityPurchased;
		public int QuantityPurchased {
			get {return this.quantityPurchased;}
			set { 
				if (value < 0) {
					// Zero is allowed; only negatives are rejected.
					throw new ArgumentOutOfRangeException("QuantityPurchased", value, Resources.NonNegativeNumberRequired);
				}
				this.quantityPurchased = value;
			}
		}

		#endregion

		public override bool Equals(object obj) {
			StockProduct p = obj as StockProduct;
			if (p == null) { return false; }
			// Unsaved products are equal only to themselves, and saved ones by Id.
			if (this.Id == 0 && p.Id == 0) { //if both are new objects
				return ReferenceEquals(this, p);
			}
			return this.Id == p.Id;
		}

		public override int GetHashCode() {
			if (this.Id == 0) { //if this one is new
				// The hash changes once Id is assigned, so a product hashed while new is lost from
				// hashed collections after saving.
				return base.GetHashCode();
			}
			//appease FxCop below; don't require TName.FullName, just [TypeOfTNameInstead].FullName
			string data = MethodInfo.GetCurrentMethod().DeclaringType.FullName + "#" + this.Id; 
			return data.GetHashCode();
		}
	}
}
